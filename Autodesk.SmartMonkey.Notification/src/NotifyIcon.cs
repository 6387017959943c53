namespace Autodesk.SmartMonkey.Notification
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The panel's notification icon: raises MouseClick when a mouse button is released on it, also when its
    /// content is a button that handles the click.
    /// </summary>
    public class NotifyIcon : ContentControl
    {
        public event MouseButtonEventHandler MouseClick;

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            MouseClick?.Invoke(this, e);
        }
    }
}
