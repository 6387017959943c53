/*
 * While something is dragged over a ListBox, scrolls the nearest enclosing ScrollViewer when the
 * pointer comes within 10 units of its top or bottom edge. The ScrollViewer is found by walking up
 * the logical Parent chain, and each DragOver event moves the offset by the same 10 units.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Autodesk.SmartMonkey.Utilities
{
    public class AutoScrollWhenDraging : Behavior<ListBox>
    {
        /// <summary>
        /// Serves both as the edge band height and as the scroll step per DragOver event.
        /// </summary>
        private const double dragScrollTolerance = 10.0;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.DragOver += new DragEventHandler(OnAssociatedObjectDragOver);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // A freshly created delegate still removes the earlier one, because delegate equality
            // compares target and method.
            AssociatedObject.DragOver -= new DragEventHandler(OnAssociatedObjectDragOver);
        }

        private void OnAssociatedObjectDragOver(object sender, DragEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox == null) return;

            var scrollViewer = GetParentScrollViewer(listBox);

            if (scrollViewer == null) return;

            var scrollY = e.GetPosition(scrollViewer).Y;

            // Example: with ActualHeight 200, Y = 5 scrolls up by 10 and Y = 195 (above 190)
            // scrolls down by 10. Anywhere between leaves the offset unchanged.
            if (scrollY < dragScrollTolerance)
            {
                // auto scroll up
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dragScrollTolerance);
            }
            else if (scrollY > scrollViewer.ActualHeight - dragScrollTolerance)
            {
                // auto scroll down
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + dragScrollTolerance);
            }
        }

        private ScrollViewer GetParentScrollViewer(FrameworkElement targetElement)
        {
            // Uses the logical Parent, not the visual tree, so a ScrollViewer that exists only
            // inside a control template is not reached. The result is null when the chain ends.
            if ((targetElement == null) || (targetElement.Parent == null))
            {
                return null;
            }

            // A parent that is not a FrameworkElement becomes null here, and the recursive call
            // then returns null.
            FrameworkElement parent = targetElement.Parent as FrameworkElement;
            if (parent is ScrollViewer)
            {
                return (ScrollViewer)parent;
            }

            return GetParentScrollViewer(parent);
        }
    }
}
