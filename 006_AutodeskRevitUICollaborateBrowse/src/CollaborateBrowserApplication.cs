using System;
using System.Linq;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.SSONET;

namespace Autodesk.Revit.UI.CollaborateBrowser
{
    /// <summary>
    /// Hooks Revit's built-in ID_COLLABORATE_BROWSER command so that running it opens the browser
    /// window.
    /// </summary>
    class CollaborateBrowserApplication : IExternalApplication
    {
        // Performs any application execution on Revit startup.  Avoid major
        // UI work from this event!
        public Result OnStartup(UIControlledApplication app)
        {
            return RegisterRevitCommandHandlers( app );
        }

        // Performs any application execution on Revit shutdown.
        public Result OnShutdown(UIControlledApplication app)
        {
            AdWebServicesBase instance = AdWebServicesBase.GetInstance();
            // Removes the logout observer that every launch of the command registers.
            instance.RemoveObserver( Services.LogoutObserver.GetInstance().GetId() );
            sApp = null;
            return Result.Succeeded;
        }

        // Perform application cleanup 
        public static void Cleanup()
        {
            AdWebServicesBase instance = AdWebServicesBase.GetInstance();
            // Called when the window closes. After this, JournalComments writes nothing until the
            // next successful launch.
            instance.RemoveObserver(Services.LogoutObserver.GetInstance().GetId()); 
            sApp = null;
        }

        // Add comments in the journal file
        public static void JournalComments(string callersName, string content)
        {
            // sApp is set only after a successful login and cleared on close or shutdown. Outside
            // that span, comments are dropped.
            if (sApp!=null) sApp.WriteJournalComment("CollaborateBrowser: " + callersName + ": " + content, true);
        }

        // Invoked by Revit when it is time to hook pre-defined Revit commands to our own commands
        public Result RegisterRevitCommandHandlers(UIControlledApplication revitApp)
        {
            // create an AddInCommandBinding for the "Collaboration from Revit Browser" command
            // and register the bindingLaunchCmd_Executed function to be called 
            // when the command is executed
            RevitCommandId launchCmdId = RevitCommandId.LookupCommandId("ID_COLLABORATE_BROWSER");
            AddInCommandBinding bindingLaunchCmd = revitApp.CreateAddInCommandBinding(launchCmdId);
            bindingLaunchCmd.Executed += new EventHandler<Events.ExecutedEventArgs>(bindingLaunchCmd_Executed);
            bindingLaunchCmd.CanExecute += new EventHandler<Events.CanExecuteEventArgs>(bindingLaunchCmd_CanExecute);

            return Result.Succeeded;
        }

        // this function is invoked by Revit before it is time to check if the command can be executed
        private void bindingLaunchCmd_CanExecute(object sender, Events.CanExecuteEventArgs e)
        {
            // Revit passes the UIApplication as the sender.
            UIApplication uiApp = sender as UIApplication;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            if (uiDoc == null)
            {
                // The command can execute if there is no document opened
                e.CanExecute = true;
                return;
            }

            Document doc = uiDoc.Document;

            ModelPath modelPath = doc.GetWorksharingCentralModelPath();
            // Only documents whose central model is on a cloud path enable the command. Local or
            // other workshared documents disable it.
            if (modelPath != null && modelPath.CloudPath == true)
            {
                // The command can execute if the document is a collaboration document
                e.CanExecute = true;
                return;
            }

            // Otherwise the command cannot execute
            e.CanExecute = false;
        }


        // this function is invoked when the command is executed
        private void bindingLaunchCmd_Executed(object sender, Events.ExecutedEventArgs e)
        {
            UIApplication uiApp = sender as UIApplication;
            AdWebServicesBase instance = AdWebServicesBase.GetInstance();
            AdWebServicesBaseUI instanceUI = AdWebServicesBaseUI.GetInstance();
            // Registered on every launch. Cleanup removes it when the window closes.
            instance.AddObserver( Services.LogoutObserver.GetInstance() );

            // User must login before browsing
            if (!instance.IsLoggedIn() || instance.IsLoginExpired())
            {
                bool loggedIn = instanceUI.Login();
                // The session state is checked again after Login(), because its return alone is
                // not trusted. If that check fails, no window opens.
                if (!loggedIn || !instance.IsLoggedIn() || instance.IsLoginExpired())
                {
                    return;
                }
            }

            // Set only after login succeeds, which enables JournalComments.
            sApp = uiApp.Application;

            // Browse the documents in Collaboration
            MainWindow.GetInstance().TakeFocusAndRestore(uiApp.MainWindowExtents);
        }


        #region ivars
        static Autodesk.Revit.ApplicationServices.Application sApp = null; 

        #endregion
    }
}
