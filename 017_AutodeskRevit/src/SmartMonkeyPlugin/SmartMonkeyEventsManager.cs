/*
 * Subscribes to the add-on host's toggle event on construction and answers it by asking Revit for
 * the dockable pane registered under the owning application's panel id and showing it.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.SmartMonkey.Service.Interface;

namespace Autodesk.Revit.SmartMonkeyPlugin
{
    public class SmartMonkeyEventsManager
    {
        SmartMonkeyApplication _smkApp;

        public SmartMonkeyEventsManager(SmartMonkeyApplication app)
        {
            _smkApp = app;
            AddonEventManager.ToggleHostFrame += new AddonEventManager.AddonEvent(ShowMonkeyInProduct);
        }

        /// <summary>
        /// Show the dockable pane when toggle event is raised
        /// </summary>
        public void ShowMonkeyInProduct(object sender, EventArgs args)
        {
            DockablePane smkDockablePane = _smkApp.RevitUIApplication.GetDockablePane(_smkApp.MonkeyPanelId);
            // If no pane comes back, the toggle does nothing.
            if (smkDockablePane != null)
            {
                smkDockablePane.Show();
            }
        }
    }
}
