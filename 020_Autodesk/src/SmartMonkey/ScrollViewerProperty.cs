/*
 * Adds an attached ScrollEnabled property for ScrollViewer. When it becomes true, a
 * PreviewMouseWheel handler is hooked that scrolls the viewer vertically by the raw wheel delta
 * and consumes the event.
 */
namespace Autodesk.SmartMonkey
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Override to the ScrollViewer.
    /// </summary>
    public class ScrollViewerProperty
    {
        public static readonly DependencyProperty ScrollEnabledProperty =
            DependencyProperty.RegisterAttached("ScrollEnabled", typeof(bool), typeof(ScrollViewerProperty),
                new PropertyMetadata(false, OnScrollEnabledChanged));

        public static void SetScrollEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollEnabledProperty, value);
        }

        public static bool GetScrollEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollEnabledProperty);
        }

        private static void OnScrollEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            // Setting the property to false only returns here. A handler added earlier stays
            // attached, and a later false-to-true change adds a second one, so each wheel notch
            // would then scroll twice.
            if (!value)
            {
                return;
            }

            ScrollViewer viewer = o as ScrollViewer;
            if (viewer == null)
            {
                return;
            }

            viewer.PreviewMouseWheel += new MouseWheelEventHandler(viewer_PreviewMouseWheel);
        }

        private static void viewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer viewer = (ScrollViewer)sender;
            // Delta is positive when the wheel turns away from the user. For example, a Delta of
            // 120 moves VerticalOffset from 300 to 180, scrolling up by 120 units.
            viewer.ScrollToVerticalOffset(viewer.VerticalOffset - e.Delta);
            // Marking the event handled keeps the normal MouseWheel handling from scrolling the
            // content a second time.
            e.Handled = true;
        }
    }
}
