/*
 * Runs a debug command that sends a fixed pair of sample analytics properties through
 * Skyscraper.LogAnalyticsRequest and then confirms with a dialog. It reads no input and always
 * reports success.
 */
using Autodesk.Revit;
using Autodesk.Revit.C4R;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SkyscraperClientHost;
using System;
using System.Collections.Generic;

namespace SkyscraperClientHost
{
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    class DebugCommandLogAnalytics : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SimpleLog.Message("DebugCommandLogAnalytics", "Will now call LogAnalytics in the Revit API, which will forward the request to an addin, which will forward the request to the C4R SDK.", false);

            Dictionary<string, string> analyticsProperties = new Dictionary<string, string>();

            DateTime utc = System.DateTime.UtcNow;
            // Both values carry the current UTC time in the culture's long time format, so entries
            // from successive runs can be told apart.
            analyticsProperties.Add("sampleKey1", "sampleValue1_" + utc.ToLongTimeString());
            analyticsProperties.Add("sampleKey2", "sampleValue2_" + utc.ToLongTimeString());
            Skyscraper.LogAnalyticsRequest(analyticsProperties);

            // showDialog defaults to true, so the user sees this; it only confirms that the call
            // returned.
            SimpleLog.Message("DebugCommandLogAnalytics", "LogAnalytics called");

            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
