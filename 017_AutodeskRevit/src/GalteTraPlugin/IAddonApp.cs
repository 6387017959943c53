/*
 * Declares the contract an add-on implements to receive Revit startup and shutdown, command
 * execution checks, collaboration monitoring and document change or sync callbacks.
 */
using System.Timers;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Events;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using SmartMonkey.Common;

namespace Autodesk.Revit.GalteTraPlugin
{
    #region Interface
    /// <summary>
    /// Interface for Add-On Application
    /// </summary>
    public interface IAddonApp
    {
        /// <summary>
        /// Receives both the controlled application and a UIApplication, so an implementer has both
        /// objects at startup.
        /// </summary>
        void OnStartup(Autodesk.Revit.UI.UIControlledApplication application, Autodesk.Revit.UI.UIApplication uiApplication);
        void OnShutdown(Autodesk.Revit.UI.UIControlledApplication application);

        /// <summary>
        /// The argument types match those of Revit's command binding Executed and CanExecute
        /// events.
        /// </summary>
        void TeamExecuted(Autodesk.Revit.UI.Events.ExecutedEventArgs e);
        void TeamCanExecuted(Autodesk.Revit.UI.Events.CanExecuteEventArgs e);

        /// <summary>
        /// Neither monitor hook takes parameters, so any state between them lives in the
        /// implementer.
        /// </summary>
        void PreCollaborationMonitor();
        void PostCollaborationMonitor();

        void OnRevitDocChanged(Autodesk.Revit.DB.Document doc);
        void OnRevitDocSyncWithCentral(CollaborationActionType actionType, CollaborationFollowupActionType followupActionType, string comments);
    }
    #endregion
}
