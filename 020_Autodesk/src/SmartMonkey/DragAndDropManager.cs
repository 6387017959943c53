namespace Autodesk.SmartMonkey
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using SmartMonkeyDB.Interface;

    /// <summary>
    /// Drag and drop between the list boxes that set IsDragDropEnabled: pressing on an item and
    /// moving past the system's drag distance drags that item (under its own type, DragType); a drop
    /// on a list asks DragDropHandler for the handler of the source and target lists and their items
    /// sources. A list that finds no handler leaves the drop to the list around it.
    /// </summary>
    public static class DragAndDropManager
    {
        public static readonly DependencyProperty IsDragDropEnabledProperty =
            DependencyProperty.RegisterAttached("IsDragDropEnabled", typeof(bool), typeof(DragAndDropManager),
            new PropertyMetadata(false, OnIsDragDropEnabledChanged));

        private static ListBox s_sourceControl;
        private static Point s_startPoint;
        private static Type s_dragType;

        /// <summary>
        /// Raised with the dragged item's type as the sender when a drag starts, and with null when
        /// it ends.
        /// </summary>
        public static event EventHandler OnDragTypeChanged;

        /// <summary>
        /// The type of the item being dragged, which is also the data format it travels under; null
        /// while no drag runs.
        /// </summary>
        public static Type DragType
        {
            get
            {
                return s_dragType;
            }
            private set
            {
                s_dragType = value;
                if (OnDragTypeChanged != null)
                {
                    OnDragTypeChanged(value, EventArgs.Empty);
                }
            }
        }

        public static bool GetIsDragDropEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragDropEnabledProperty);
        }

        public static void SetIsDragDropEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragDropEnabledProperty, value);
        }

        /// <summary>
        /// The item of this list box (not of a list nested in it) under the point, or null.
        /// </summary>
        public static object GetObjectDataFromPoint(ListBox source, Point point)
        {
            DependencyObject element = source.InputHitTest(point) as DependencyObject;
            while (element != null && element != source)
            {
                object data = source.ItemContainerGenerator.ItemFromContainer(element);
                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }

                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }

        private static void OnIsDragDropEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox listBox = d as ListBox;
            if (listBox == null)
            {
                return;
            }

            listBox.AllowDrop = (bool)e.NewValue;
            listBox.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            listBox.PreviewMouseMove -= OnPreviewMouseMove;
            listBox.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                listBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                listBox.PreviewMouseMove += OnPreviewMouseMove;
                listBox.Drop += OnDrop;
            }
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Nested lists all see the press; the innermost list under the mouse is the source.
            ListBox listBox = (ListBox)sender;
            if (UIUtility.GetVisualParent<ListBox>(e.OriginalSource) == listBox)
            {
                s_sourceControl = listBox;
                s_startPoint = e.GetPosition(listBox);
            }
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            ListBox source = (ListBox)sender;
            if (source != s_sourceControl || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector moved = e.GetPosition(source) - s_startPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // An item being edited (a category being named) is not dragged.
            object data = GetObjectDataFromPoint(source, s_startPoint);
            IDraggable draggable = data as IDraggable;
            if (data == null || (draggable != null && draggable.IsEditing))
            {
                s_sourceControl = null;
                return;
            }

            try
            {
                DragType = data.GetType();
                DragDrop.DoDragDrop(source, new DataObject(data), DragDropEffects.Move | DragDropEffects.Copy);
            }
            finally
            {
                s_sourceControl = null;
                DragType = null;
            }
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            ListBox target = (ListBox)sender;
            if (s_sourceControl == null || DragType == null || !e.Data.GetDataPresent(DragType))
            {
                return;
            }

            DragDropHandler handler = DragDropHandler.GetDragDropHandler(
                s_sourceControl, s_sourceControl.ItemsSource, target, target.ItemsSource, e);
            if (handler != null)
            {
                handler.DoDragDrop(e);
                e.Handled = true;
            }
        }
    }
}
