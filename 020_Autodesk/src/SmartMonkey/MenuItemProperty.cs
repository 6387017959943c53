namespace Autodesk.SmartMonkey
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Override to the MenuItem, especially for the Place and HorizontalOffset of the child Popup.
    /// </summary>
    public class MenuItemProperty
    {
        /// <summary>
        /// A marker value rather than a real offset: setting exactly 0.1 asks for a computed
        /// offset. The exact equality check below works because both sides come from this same
        /// field.
        /// </summary>
        public static readonly double NeedCalculatedMenuItemOffset = 0.1;
        public static readonly double CustomedMenuItemWidth = 200;
        public static readonly DependencyProperty MenuItemPlaceOffsetProperty =
            DependencyProperty.RegisterAttached("MenuItemPlaceOffset", typeof(double), typeof(MenuItemProperty),
                    new PropertyMetadata(0d, OnMenuItemOffsetChanged));

        public static void SetMenuItemPlaceOffset(DependencyObject obj, double value)
        {
            obj.SetValue(MenuItemPlaceOffsetProperty, value);
        }

        public static double GetMenuItemPlaceOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(MenuItemPlaceOffsetProperty);
        }

        private static void OnMenuItemOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            MenuItem targetItem = obj as MenuItem;
            if (targetItem == null)
            {
                return;
            }

            // Before load the popup part may not exist yet, so the work waits for Loaded. Each
            // change made before load adds its own handler, and they run in order, so the last
            // value set wins.
            if (!targetItem.IsLoaded)
            {
                targetItem.Loaded += (p1, p2) => 
                {
                    SetHorizontalOffset(targetItem, e.NewValue);
                };
            }
            else
            {
                SetHorizontalOffset(targetItem, e.NewValue);
            }
        }

        private static void SetHorizontalOffset(MenuItem targetItem, object value)
        {
            // The template must be applied first, or FindName cannot locate PART_Popup on an item
            // that has never rendered.
            targetItem.ApplyTemplate();

            Popup targetPopup = targetItem.Template.FindName("PART_Popup", targetItem) as Popup;
            if (targetPopup == null)
            {
                return;
            }

            // Make the expression here to ensure all the properties are set in the right sequence,
            // It can avoid the position jump from between the source width to the target width.
            // Set the width to 200 for there is empty space at the right side of the PART_Popup elements.
            double horizontalOffset = (double)value;
            if (horizontalOffset == NeedCalculatedMenuItemOffset)
            {
                targetPopup.Width = CustomedMenuItemWidth;
                // This right-aligns the popup with the item. For example, an item Width of 120
                // against the 200-wide popup gives an offset of 120 - 200 = -80. The popup width
                // is set first because the offset is derived from it.
                horizontalOffset = targetItem.Width - targetPopup.Width;
            }

            if (targetPopup != null)
            {
                targetPopup.HorizontalOffset = horizontalOffset;
            }
        }

        public static readonly DependencyProperty MenuItemPlaceProperty =
            DependencyProperty.RegisterAttached("MenuItemPlace", typeof(PlacementMode), typeof(MenuItemProperty),
                    new PropertyMetadata(PlacementMode.Bottom, OnMenuItemPlaceChanged));

        public static void SetMenuItemPlace(DependencyObject obj, PlacementMode value)
        {
            obj.SetValue(MenuItemPlaceProperty, value);
        }

        public static PlacementMode GetMenuItemPlace(DependencyObject obj)
        {
            return (PlacementMode)obj.GetValue(MenuItemPlaceProperty);
        }

        private static void OnMenuItemPlaceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            MenuItem targetItem = obj as MenuItem;
            if (targetItem == null)
            {
                return;
            }

            if (!targetItem.IsLoaded)
            {
                targetItem.Loaded += (p1, p2) =>
                {
                    SetTargetMenuItemPlace(targetItem, e.NewValue);
                };
            }
            else
            {
                SetTargetMenuItemPlace(targetItem, e.NewValue);
            }
        }

        private static void SetTargetMenuItemPlace(MenuItem targetItem, object value)
        {
            Popup targetPopup = targetItem.Template.FindName("PART_Popup", targetItem) as Popup;
            PlacementMode placementProperty = (PlacementMode)value;

            // Make the expression here to ensure all the properties are set in the right sequence,
            // It can avoid the position jump from between the source width to the target width.
            // Set the width to 200 for there is empty space at the right side of the PART_Popup elements.
            if (targetPopup != null)
            {
                // The offsets and width are set before Placement so that the popup is positioned
                // once, with its final size.
                targetPopup.VerticalOffset = 10;
                targetPopup.HorizontalOffset = -2;
                targetPopup.Width = CustomedMenuItemWidth;
                targetPopup.Placement = placementProperty;
            }
        }
    }
}
