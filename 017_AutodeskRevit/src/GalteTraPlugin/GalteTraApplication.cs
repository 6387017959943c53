using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.SmartMonkeyPlugin;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using SmartMonkey.Common;

namespace Autodesk.Revit.GalteTraPlugin
{
    /// <summary>
    /// The application the host loads: starts the add-on once the host has started (when a UIApplication can be
    /// had), hands it the activated views' documents and the synchronisations with central, and shuts it down.
    /// </summary>
    public class GalteTraApplication : IExternalApplication
    {
        private readonly IAddonApp m_addonApp = new SmartMonkeyApplication();
        private UIControlledApplication m_application;

        public Result OnStartup(UIControlledApplication application)
        {
            m_application = application;
            application.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;
            application.ViewActivated += OnViewActivated;
            application.ControlledApplication.DocumentSynchronizedWithCentral += OnDocumentSynchronizedWithCentral;
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            m_addonApp.OnShutdown(application);
            return Result.Succeeded;
        }

        private void OnApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
        {
            m_addonApp.OnStartup(m_application, new UIApplication(sender as Application));
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            m_addonApp.OnRevitDocChanged(e.Document);
        }

        private void OnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
        {
            m_addonApp.OnRevitDocSyncWithCentral(CollaborationActionType.None, CollaborationFollowupActionType.None, e.Comments);
        }
    }
}
