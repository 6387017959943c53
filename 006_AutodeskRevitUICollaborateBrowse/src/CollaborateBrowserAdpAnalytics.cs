/*
 * Sends one usage-analytics event through the ADP desktop SDK, tagging the "Publish Latest"
 * cloud-model command. A lazily created shared instance must get Initialize from the add-in's
 * startup before collectPulbishCloudModelData can send anything. Until then the send does nothing.
 */
using Autodesk.ADPDesktopSDK;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace Autodesk.Revit.UI.CollaborateBrowser
{
    class CollaborateBrowserAdpAnalytics
    {

        private static CollaborateBrowserAdpAnalytics instance;
        private ControlledApplication application;
        private AddInId addinId;

        public string collaborateBrowserWaypoint = "Rvt.CollaborateBrowser";
        public string att_publishCloudModelCommand = "Rvt.Attr.PublishCloudModelCommand";

        /// <summary>
        /// Private, so the Instance property is the only way to get an object.
        /// </summary>
        private CollaborateBrowserAdpAnalytics() { }

        /// <summary>
        /// Stores the controlled application and add-in id that later sends are reported under.
        /// </summary>
        public void Initialize(UIControlledApplication application, AddInId addinId)
        {
            this.application = application.ControlledApplication;
            this.addinId = addinId;
        }

        public static CollaborateBrowserAdpAnalytics Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CollaborateBrowserAdpAnalytics();
                }
                return instance;
            }
        }
        public void collectPulbishCloudModelData()
        {
            // Skips reporting when Initialize has not run yet.
            if (application == null) { return; }
            try
            {

                var analytics = new Autodesk.ADPDesktopSDK.Facets.Core(null);
                analytics.Scope = Autodesk.ADPDesktopSDK.Facets.Core.ScopeEnum.Application;
                analytics.Type = Autodesk.ADPDesktopSDK.Facets.Core.TypeEnum.Information;
                var component = analytics.Facet<Autodesk.ADPDesktopSDK.Facets.Component>();
                component.ComponentName = collaborateBrowserWaypoint;
                component.ComponentType = "waypoint";
                component.SetComponentAttribute(att_publishCloudModelCommand, "Publish Latest");

                // Any SDK failure goes to the catch and is written to the journal instead of
                // reaching the caller.
                application.SendAdpData(addinId, analytics);
            }
            catch (Exception ex)
            {
                application.WriteJournalComment(string.Format("Collect ADP analytical data failed: {0}", ex.Message), true);
            }
        }

    }
}
