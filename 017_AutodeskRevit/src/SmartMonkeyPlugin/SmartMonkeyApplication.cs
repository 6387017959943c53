using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.GalteTraPlugin;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Service.Interface;
using SmartMonkey.Common;

namespace Autodesk.Revit.SmartMonkeyPlugin
{
    /// <summary>
    /// The chat panel in the host: starts the panel's services, docks its page, and hands the host's
    /// document changes and synchronisations on to the project service.
    /// </summary>
    public class SmartMonkeyApplication : IAddonApp
    {
        private readonly IAddonService m_addon = ServiceFactory.CreateAddonService();
        private SmartMonkeyEventsManager m_eventsManager;

        public UIApplication RevitUIApplication { get; private set; }

        public DockablePaneId MonkeyPanelId { get; } = new DockablePaneId(new Guid("3C8E5A27-91D4-4F06-B1E2-6A9D07C4F583"));

        public void OnStartup(UIControlledApplication application, UIApplication uiApplication)
        {
            RevitUIApplication = uiApplication;
            m_addon.Bootstrap("REVIT");
            m_eventsManager = new SmartMonkeyEventsManager(this);
            // The services run without the page; the pane is then not there to show.
            try
            {
                RegisterMonkeyPane(application);
            }
            catch (Exception ex)
            {
                m_addon.LogWarn(this, ex.Message, ex);
            }
        }

        private void RegisterMonkeyPane(UIControlledApplication application)
        {
            application.RegisterDockablePane(MonkeyPanelId, Autodesk.SmartMonkey.Resources.Resources.ApplicationTitle, new SmartMonkeyPage());
        }

        public void OnShutdown(UIControlledApplication application)
        {
            if (AddonEventManager.ApplicationClosing != null)
            {
                AddonEventManager.ApplicationClosing(this, EventArgs.Empty);
            }
            m_addon.Shutdown();
        }

        public void TeamExecuted(ExecutedEventArgs e)
        {
            m_eventsManager.ShowMonkeyInProduct(this, EventArgs.Empty);
        }

        public void TeamCanExecuted(CanExecuteEventArgs e)
        {
            e.CanExecute = true;
        }

        public void PreCollaborationMonitor()
        {
            m_eventsManager.ShowMonkeyInProduct(this, EventArgs.Empty);
        }

        public void PostCollaborationMonitor()
        {
        }

        /// <summary>
        /// The project service gets the cloud central model of the document (its project, id and file name), or
        /// no model for any other document.
        /// </summary>
        public void OnRevitDocChanged(Document doc)
        {
            CentralFileInfo info = new CentralFileInfo();
            ModelPath central = doc.GetWorksharingCentralModelPath();
            if (central != null && central.CloudPath)
            {
                info.ProjectId = central.GetProjectGUID();
                info.CentralModelId = central.GetModelGUID().ToString();
                info.CentralFileName = Path.GetFileName(central.ToString());
            }
            ServiceFactory.CreateProjectService().OnRevitDocumentChanged(info);
        }

        public void OnRevitDocSyncWithCentral(CollaborationActionType actionType, CollaborationFollowupActionType followupActionType, string comments)
        {
            ServiceFactory.CreateProjectService().OnRevitDocumentSynchronizedWithCentral(actionType, followupActionType, comments);
        }
    }
}
