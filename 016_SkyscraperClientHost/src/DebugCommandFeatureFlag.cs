/*
 * Runs a debug command that collects a feature name, namespace, user id and default in a dialog,
 * queries the flag through Skyscraper.IsEnabled, and reports the result to the journal and in a
 * dialog. The dialog's model stays empty when it is cancelled, so the command ends early. A failed
 * query is logged through SimpleLog, which also shows it, and the command ends without a result
 * dialog.
 */
using Autodesk.Revit;
using Autodesk.Revit.C4R;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SkyscraperClientHost;
using SkyscraperClientHost.View;
using System;
using System.Collections.Generic;

namespace SkyscraperClientHost
{
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    class DebugCommandFeatureFlag : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SimpleLog.Message("DebugCommandFeatureFlag", "Will now call IsEnabled in the Revit API, which will forward the request to an addin, which will forward the request to the C4R SDK.", false);

            // ShowDialog blocks until the window closes, so the model read below holds only what
            // OK copied into it.
            var view = new TheView();
            view.ShowDialog();

            var model = view.Model;
            // FeatureName is set only when OK was pressed, so a cancelled or closed dialog leaves
            // it null and the command ends here as a success.
            if (String.IsNullOrWhiteSpace(model.FeatureName))
                return Result.Succeeded;

            var featureName = model.FeatureName;
            var namespaceName = model.NamespaceName;
            var userId = model.UserId;
            // Only Disabled maps to false; Enabled maps to true.
            var defaultValue = model.DefaultValue == Model.DefaultValueTypeModel.Disabled ? false : true;
            
            try
            {
                // The variable is reused: from here on it holds the flag state returned for the
                // request, not the default the user chose.
                defaultValue = Skyscraper.IsEnabled(featureName, namespaceName, userId, defaultValue);
            }
            catch (Exception ex)
            {
                // showDialog is left at its default, so this failure is shown to the user as well
                // as written to the journal.
                SimpleLog.Message("DebugCommandFeatureFlag: Error calling web service", ExceptionMessageUtility.FullMessage(ex));
                return Result.Succeeded;
            }

            var fn = featureName;
            try
            {
                // Keeps the text after the last colon, so "a:b:c" gives "c"; with no colon
                // LastIndexOf returns -1, nothing is removed and the full name is shown.
                fn = featureName.Remove(0, 1 + featureName.LastIndexOf(':'));
            }
            catch (Exception ex1)
            {
                SimpleLog.Message("DebugCommandFeatureFlag", "Feature name malformatted '" + fn + "' : " + ExceptionMessageUtility.FullMessage(ex1));
            }

            var m = "IsEnabled Result for '" + fn + "' : " + defaultValue.ToString();
            SimpleLog.Message("DebugCommandFeatureFlag", m);

            TaskDialog.Show("DebugCommandFeatureFlag", m);
            return Result.Succeeded;

        }

        /// <summary>
        /// Always available, whatever document or selection is active.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
