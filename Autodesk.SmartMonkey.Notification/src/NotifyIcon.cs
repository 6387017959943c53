namespace Autodesk.SmartMonkey.Notification
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The panel's notification icon: raises MouseClick when a mouse button is released on it.
    /// </summary>
    public class NotifyIcon : ContentControl
    {
        public event MouseButtonEventHandler MouseClick;

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            MouseClick?.Invoke(this, e);
        }
    }
}
