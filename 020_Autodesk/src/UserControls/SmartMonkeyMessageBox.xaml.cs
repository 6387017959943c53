/*
 * A modal message window bound to a PopupMessageData built from title, text, button type and
 * content type. Static helpers show it as an error, success or yes/no confirmation. ShowMessage
 * picks an owner: the WPF Window containing the parent element, or else the Win32 window hosting
 * it. In the Win32 case it also centers the box over that window by hand, from its screen
 * rectangle scaled for DPI.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Autodesk.SmartMonkey.Resources;
using System.Windows.Interop;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for SmartMonkeyMessageBox.xaml
    /// </summary>
    public partial class SmartMonkeyMessageBox : Window
    {
        private Autodesk.SmartMonkey.PopupMessageData m_message;

        public SmartMonkeyMessageBox(string strTitle, string strMessage, Autodesk.SmartMonkey.PopMessageType messageType, Autodesk.SmartMonkey.PopMessageContentType contentType)
        {
            m_message = new Autodesk.SmartMonkey.PopupMessageData(strTitle, strMessage, messageType, contentType);

            InitializeComponent();

            // Set after InitializeComponent so the XAML bindings resolve against the message data.
            DataContext = m_message;
        }

        /// <summary>
        /// Matches the Win32 RECT layout that GetWindowRect fills, in screen pixels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        static extern int GetWindowRect(IntPtr hwnd, out Rect lpRect);

        public static void ShowErrorMessage(string errMessage, DependencyObject parent)
        {
            SmartMonkeyMessageBox.ShowMessage(Autodesk.SmartMonkey.Resources.Resources.ErrorMessageBoxTitle, errMessage, Autodesk.SmartMonkey.PopMessageType.OK, parent);
        }

        public static void ShowSuccessMessage(string successMessage, DependencyObject parent)
        {
            SmartMonkeyMessageBox.ShowMessage(Autodesk.SmartMonkey.Resources.Resources.SuccessMessageTitle, successMessage, Autodesk.SmartMonkey.PopMessageType.OK, parent);
        }

        public static bool ShowConfirmRequestMessage(string ConfirmMessage, DependencyObject parent)
        {
            bool? result = SmartMonkeyMessageBox.ShowMessage(Autodesk.SmartMonkey.Resources.Resources.ConfirmMessageBoxTitle, ConfirmMessage, Autodesk.SmartMonkey.PopMessageType.YesNo, parent);
            // Anything other than true counts as not confirmed.
            return result != null && (bool)result;
        }

        public static bool? ShowMessage(string title, string message, Autodesk.SmartMonkey.PopMessageType actionType, DependencyObject parent, Autodesk.SmartMonkey.PopMessageContentType contentType = Autodesk.SmartMonkey.PopMessageContentType.Plain)
        {
            // Without a parent no dialog is shown and the caller gets null.
            if (parent == null)
            {
                return null;
            }

            // Null when the element is not inside a WPF Window, for example content placed
            // directly in an HwndSource.
            Window window = Window.GetWindow(parent);
            Window SmartMonkeyMessageBox = new SmartMonkeyMessageBox(title, message, actionType, contentType);
            if (window != null)
            {
                SmartMonkeyMessageBox.Owner = window;
            }
            else if (parent is Visual)
            {
                HwndSource source = (HwndSource)PresentationSource.FromVisual((Visual)parent);
                if (source != null)
                {
                    IntPtr handleWnd = source.Handle;
                    WindowInteropHelper ownerHelper = new WindowInteropHelper(SmartMonkeyMessageBox);
                    // A Win32 owner keeps the dialog above the host window.
                    ownerHelper.Owner = handleWnd;

                    Rect lpRect = new Rect();
                    GetWindowRect(handleWnd, out lpRect);
                    int left = lpRect.Left;
                    int width = lpRect.Right - lpRect.Left;
                    int top = lpRect.Top;
                    int height = lpRect.Bottom - lpRect.Top;
                    SmartMonkeyMessageBox.WindowStartupLocation = WindowStartupLocation.Manual;

                    using (System.Drawing.Graphics desGraphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                    {
                        // Ratio of the configured default DPI to the screen DPI, converting the
                        // pixel rectangle into the units Left and Top use.
                        float propScalerX = Autodesk.SmartMonkey.Service.Interface.AddonUISettings.DefaultDpiX / desGraphics.DpiX;
                        float propScalerY = Autodesk.SmartMonkey.Service.Interface.AddonUISettings.DefaultDpiY / desGraphics.DpiY;

                        // Example with a scale of 1: host left 300, width 800 and box width 400
                        // give Left = 300 + (800 - 400) / 2 = 500.
                        SmartMonkeyMessageBox.Left = (left * propScalerX) + (((width * propScalerX) - SmartMonkeyMessageBox.Width) / 2);
                        SmartMonkeyMessageBox.Top = (top * propScalerY) + (((height * propScalerY) - SmartMonkeyMessageBox.Height) / 2);
                    }
                }
            }
            // Blocks until the box closes; the result is true only when OnOK ran.
            return SmartMonkeyMessageBox.ShowDialog();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is what makes ShowDialog return true.
            this.DialogResult = true;
            Close();
        }
    }
}
