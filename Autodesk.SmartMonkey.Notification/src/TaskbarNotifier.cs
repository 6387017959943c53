namespace Autodesk.SmartMonkey.Notification
{
    using System.Windows;

    /// <summary>
    /// A borderless window that pops up above the taskbar, at the bottom right of the work area, and stays until
    /// it is hidden.
    /// </summary>
    public class TaskbarNotifier : Window
    {
        public TaskbarNotifier()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            // Closing hides the window, so the one instance can pop up again.
            Closing += (sender, e) => { e.Cancel = true; ForceHidden(); };
        }

        /// <summary>
        /// Shows the window at the bottom right of the work area.
        /// </summary>
        public void Notify()
        {
            Show();
            UpdateLayout();
            Rect workArea = SystemParameters.WorkArea;
            Left = workArea.Right - ActualWidth;
            Top = workArea.Bottom - ActualHeight;
        }

        public void ForceHidden()
        {
            Hide();
        }

        public bool IsOpened()
        {
            return IsVisible;
        }
    }
}
