/*
 * Relays single-sign-on events to the main window's web page by calling its script functions
 * handleLogout and handleLogin. One lazily created instance is shared through GetInstance and
 * identified by the random Guid that GetId returns; other events are ignored, and AboutToLogout
 * always allows logout.
 */
using System;
using Autodesk.Revit.SSONET;

namespace Autodesk.Revit.UI.CollaborateBrowser.Services
{
    class LogoutObserver : IAdWebServicesObserver
    {
        private Guid m_guid;

        private static LogoutObserver instance;

        public static LogoutObserver GetInstance()
        {
            if (instance == null)
            {
                instance = new LogoutObserver();
            }
            return instance;
        }

        private LogoutObserver() { m_guid = Guid.NewGuid(); }

        public void LoggedOut()
        {
            MainWindow.GetInstance().WebBrowser.InvokeScript("handleLogout");
        }

        public Guid GetId()
        {
            return m_guid;
        }

        public void LoggedIn()
        {
            // Nothing is sent before the page has loaded, or if the service does not confirm an
            // active login.
            if (MainWindow.GetInstance().WebBrowser.IsLoaded)
            {
                if (AdWebServicesBase.GetInstance().IsLoggedIn())
                {
                    MainWindow.GetInstance().WebBrowser.InvokeScript("handleLogin");
                }
            }
        }

        public void LoggingOut() { }
        public void ServerChanged() { }
        public void TokenRefreshed() { }
        public void AccountCreated() { }
        public bool AboutToLogout() { return true; }

    }
}
