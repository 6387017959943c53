/*
 * Hosts the collaboration browser page in a WPF window that exists once at a time, is owned by the
 * Revit main frame and is reached through GetInstance. TakeFocusAndRestore shows the window the
 * first time and on later calls only restores and activates it. Window_Loaded then installs the
 * hook, a keyboard message hook and the page, and WebBrowser_LoadCompleted attaches a handler that
 * suppresses the page's context menu. Closing removes those handlers, and OnClosed disposes the
 * browser and hook and clears the singleton, so the next GetInstance call builds a fresh window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using mshtml;
using System.Windows.Interop;
using System.ComponentModel;

namespace Autodesk.Revit.UI.CollaborateBrowser
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region init and destory
        /// <summary>
        /// Lazily creates the single window. The reference stays set until OnClosed clears it, so
        /// every call between opening and closing returns the same window.
        /// </summary>
        public static MainWindow GetInstance()
        {
            if (instance == null)
            {
                instance = new MainWindow();
            }

            return instance;
        }

        public void TakeFocusAndRestore(Autodesk.Revit.DB.Rectangle RevitExtents)
        {
            // Sizing and owner assignment happen only on the first show. Later calls skip straight
            // to restoring and activating, which keeps any size the user has since given the
            // window.
            if (!showing)
            {
                // The window takes 64% of Revit's height and width. For example, a Revit frame
                // 1000 high and 1600 wide gives a window 640 by 1024.
                this.Height = (RevitExtents.Bottom - RevitExtents.Top) * 0.64;
                this.Width = (RevitExtents.Right - RevitExtents.Left) * 0.64;
                // The invisible owner window used to make the main window on top of Revit
                WindowInteropHelper windowOwner = new WindowInteropHelper(this);
                // The owner handle is set before Show so that this window stays above Revit's main
                // frame.
                windowOwner.Owner = CollaborateBrowserHook.getRevitMainFrame();
                Show();
            }

            // in case, the main window is minimized
            if (this.WindowState == WindowState.Minimized) this.WindowState = WindowState.Normal;

            // bring the MainWindow to the top
            Activate();  

            // This is set after the first show so that repeated commands reuse the window instead
            // of resizing it. OnClosed resets it.
            showing = true;
        }
        #endregion

        #region override and partial functions
        /// <summary>
        /// Detaches the handlers added in WebBrowser_LoadCompleted and Window_Loaded while the
        /// document and the window handle still exist. The removal matches only because it uses the
        /// same delegate instance stored in handler.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            HTMLDocumentEvents2_Event documentEvents;
            documentEvents = WebBrowser.Document as HTMLDocumentEvents2_Event;
            if ( documentEvents != null )
            {
                documentEvents.oncontextmenu -= handler;
            }

            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            if (handle != IntPtr.Zero)
            {
                HwndSource source = HwndSource.FromHwnd(handle);
                source.RemoveHook(WndProc);
            }
        }

        /// <summary>
        /// Application cleanup runs first: it removes the logout observer and clears the stored
        /// Revit application. The browser and hook are then disposed and the showing flag reset.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Perform application cleanup
            CollaborateBrowserApplication.Cleanup();
            WebBrowser.Dispose();

            showing = false;

            if (m_hook != null)
            {
                m_hook.Dispose();
                m_hook = null;
            }

            // Clearing the static reference makes GetInstance construct a new window next time,
            // because a closed WPF window cannot be shown again.
            instance = null;
        }
        #endregion

        #region event handling
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists by the time the Loaded event fires, so the hook and the
            // message hook are created here rather than in the constructor.
            IntPtr hwndHost = (new WindowInteropHelper(this)).Handle;
            m_hook = new CollaborateBrowserHook(hwndHost);

            // register shortcut keys
            HwndSource source = HwndSource.FromHwnd(hwndHost);
            source.AddHook(WndProc);

            // The page path is built from the folder of the executing assembly, so the
            // BrowserResources files have to sit beside the add-in binary.
            string binariesPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ;
            Uri uri = new Uri(binariesPath + ".\\BrowserResources\\index.html", UriKind.Absolute);

            WebBrowser.Source = uri;
        }

        /// <summary>Once the page is loaded, its document rejects the browser's context menu.</summary>
        private void WebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // The handler is kept in a field so that OnClosing can unsubscribe the identical
            // delegate.
            HTMLDocumentEvents2_Event documentEvents = WebBrowser.Document as HTMLDocumentEvents2_Event;
            if (documentEvents != null)
            {
                handler = new HTMLDocumentEvents2_oncontextmenuEventHandler(RejectContextMenu);
                documentEvents.oncontextmenu += handler;
            }
        }

        #region shortcut keys
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYFIRST = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_KEYLAST = 0x0109;
        private const int WM_CHAR = 0x0102;
        private const int WM_DEADCHAR = 0x0103;
        private const int WM_SYSCHAR = 0x0106;
        private const int WM_SYSDEADCHAR = 0x0107;
        /// <summary>
        /// Backspace and the arrow keys are converted to Win32 virtual-key codes so they can be
        /// compared with wParam. Messages for these keys are left unhandled and take normal
        /// processing instead of going to the browser's accelerator handling.
        /// </summary>
        private List<int> ignoreKeyCodes = new List<int>() { KeyInterop.VirtualKeyFromKey(Key.Back), 
                                                             KeyInterop.VirtualKeyFromKey(Key.Left), 
                                                             KeyInterop.VirtualKeyFromKey(Key.Right),
                                                             KeyInterop.VirtualKeyFromKey(Key.Up),
                                                             KeyInterop.VirtualKeyFromKey(Key.Down)};

        /// <summary>
        /// Looks only at keyboard messages from WM_KEYFIRST to WM_KEYLAST. Only key-down and
        /// system-key-down messages are repackaged as an MSG and offered to the WebBrowser's
        /// TranslateAccelerator, and handled takes its result, so a key the browser consumes goes
        /// no further. The return value is always zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;
            if (msg >= WM_KEYFIRST && msg <= WM_KEYLAST)
            {
                if (!ignoreKeyCodes.Contains((int)wParam))
                {
                    if (msg == WM_KEYDOWN || msg == WM_SYSKEYDOWN)
                    {
                        MSG msgStruct = new MSG()
                        {
                            hwnd = hwnd,
                            message = msg,
                            lParam = lParam,
                            wParam = wParam
                        };
                        handled = ((IKeyboardInputSink)WebBrowser).TranslateAccelerator(ref msgStruct, ModifierKeys.None);
                    }
                }
            }
            return IntPtr.Zero;
        }
        #endregion
        #endregion

        #region private functions
        private MainWindow()
        {
            InitializeComponent();
            // Page script reaches ScriptHelper through this object.
            WebBrowser.ObjectForScripting = ScriptHelper.GetInstance();
            // assuming not showing until TakeFocusAndRestore function is called
            showing = false; 
        }

        private bool showing;

        private static MainWindow instance = null;

        private HTMLDocumentEvents2_oncontextmenuEventHandler handler;

        /// <summary>
        /// Created in Window_Loaded from the window handle and disposed in OnClosed.
        /// </summary>
        private CollaborateBrowserHook m_hook = null;

        private static bool RejectContextMenu(IHTMLEventObj x)
        { 
            // returning false as the handler means rejecting the normal context menu
            return false; 
        }
        #endregion
    }
}
