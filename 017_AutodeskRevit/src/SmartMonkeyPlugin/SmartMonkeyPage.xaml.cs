/*
 * Supplies a page as the content of a Revit dockable pane, first docked on the left, and handles
 * two page events. Size changes rescale the inner element by the ratio of the add-on's default DPI
 * to the screen DPI. F1 opens contextual help from either a URL or a context id, depending on an
 * app setting. An add-on service created with each page supplies the DPI defaults and the setting
 * check, and logs warnings.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Service.Interface;

namespace Autodesk.Revit.SmartMonkeyPlugin
{
    /// <summary>
    /// Interaction logic for SmartMonkeyPage.xaml
    /// </summary>
    public partial class SmartMonkeyPage : Page, IDockablePaneProvider
    {
        private IAddonService m_addon = ServiceFactory.CreateAddonService();
        
        public SmartMonkeyPage()
        {
            InitializeComponent();
        }

        #region IDockablePaneProvider
        
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // The page itself becomes the pane content; only the initial dock position is set, and
            // the rest of the state keeps its defaults.
            data.FrameworkElement = this;
            DockablePaneState state = new DockablePaneState();
            state.DockPosition = DockPosition.Left;
            data.InitialState = state;
        }

        #endregion

        #region Event handlers

        private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            
            double height = e.NewSize.Height;
            double width = e.NewSize.Width;

            try
            {
                var defaultDpiX = AddonUISettings.DefaultDpiX;
                var defaultDpiY = AddonUISettings.DefaultDpiY;

                // A Graphics for the zero window handle reads the desktop DPI; for example, with a
                // default of 96 and a screen DPI of 144, a width of 300 becomes 200.
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    float dpiX = graphics.DpiX;
                    width = (defaultDpiX / dpiX) * width;

                    float dpiY = graphics.DpiY;
                    height = (defaultDpiY / dpiY) * height;
                }
            }
            catch (Exception ex)
            {
                // If reading the DPI fails, the error is logged and the unscaled page size is
                // kept.
                m_addon.LogWarn(this, ex.ToString(), ex);
            }
            finally
            {
                // Runs whether or not scaling succeeded, so the element follows every page resize.
                smartMonkey.Height = height;
                smartMonkey.Width = width;
                smartMonkey.BringIntoView();
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Autodesk.Revit.UI.ContextualHelp helpObj = null;
                if (m_addon.IsAppSettingEnabled("UseBetaHelp"))
                {
                    helpObj = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url,
                                                                   "http://help-staging-beta.example/view/RVT/2015/ENU/?contextId=HID_Communicate_Help");
                }
                else
                {
                    helpObj = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.ContextId, "HID_Communicate_Help");
                }
                if (helpObj != null)
                {
                    helpObj.Launch();
                }
                // Marking F1 handled keeps the key from reaching other handlers after help is
                // launched.
                e.Handled = true;
            }
        }

        #endregion
    }
}
