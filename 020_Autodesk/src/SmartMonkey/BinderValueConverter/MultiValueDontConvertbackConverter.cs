using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class NoResultGridVisibilityConverter : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Values are [isSearching, keyword, a current Visibility]. A keyword that is not a
            // string, including null, collapses.
            if (!(values[1] is String)) return Visibility.Collapsed;
            var keyword = (string) values[1];
            var isSearching = (bool) values[0];
            var currentVisibility = (Visibility) values[2];

            // Shown only when the third value is not Visible, no search is running and the keyword
            // is non-empty.
            if (currentVisibility != Visibility.Visible && !isSearching && keyword != "")
                return Visibility.Visible;

            return Visibility.Collapsed;
        }
    }

    public class TalkListWidthConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var width = (double) value;
            // Example: a width of 300 gives 294. Value must be a double.
            return width - 6;
        }
    }

    public class UserNameColorConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var isCurrentUserStatus = (bool) value;
            // True gives a green brush, false a grey one. A new brush is created on every call.
            var color = isCurrentUserStatus
                ? System.Windows.Media.Color.FromRgb(69, 176, 113)
                : System.Windows.Media.Color.FromRgb(153, 153, 153);
            return new System.Windows.Media.SolidColorBrush(color);
        }
    }

    public class StringToVisibility : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Null and whitespace-only text collapse. A non-string value throws on the cast.
            Visibility vis = Visibility.Collapsed;
            if (value != null)
            {
                var str = (string) value;
                vis = str.Trim().Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            }

            return vis;
        }
    }

    public class StringToBool : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Same rule as StringToVisibility but returns a bool, and a non-string gives false
            // instead of throwing.
            var str = value as string;
            return str != null && !string.IsNullOrWhiteSpace(str);
        }
    }

    public class IntToBool : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var num = (int) value;

            // Only counts above zero are true; negatives give false.
            return num > 0 ? true : false;
        }
    }

    public class CountToString : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var number = (int) value;
            // Example: 5 becomes " (5)", with the leading space for appending to a label.
            return string.Format(" ({0})", number);
        }
    }

    public class GeneralMultiConvertor : MultiValueDontConvertbackConverter
    {
        public override Object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Packs the bound values into a List<object>, the shape the menu commands cast their
            // parameters to.
            return values.ToList();
        }
    }

    public class TabSizeConverter : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var tabControl = values[0] as TabControl;

            if (tabControl == null)
            {
                return Binding.DoNothing;
            }
            // Hidden tabs still count, since only Collapsed is skipped.
            var visibleCount = 0;
            TabItem tabItem;

            foreach (var item in tabControl.Items)
            {
                // Items that are not TabItems are mapped to their generated containers.
                tabItem = item is TabItem
                              ? (TabItem) item
                              : (TabItem) tabControl.ItemContainerGenerator.ContainerFromItem(item);
                if (tabItem.Visibility != Visibility.Collapsed)
                {
                    visibleCount++;
                }
            }

            // With no visible tabs the target is left unchanged, which also avoids dividing by
            // zero.
            if(visibleCount == 0)
            {
                return Binding.DoNothing;
            }

            // Splits the inner width equally. Example: ActualWidth 400, borders 1 and 1, 3 visible
            // tabs gives 398 / 3 ≈ 132.67, minus 3 = 129.67. Widths of 2 or less give 0.
            var width = (tabControl.ActualWidth - tabControl.BorderThickness.Left -
                 tabControl.BorderThickness.Right) / (double)visibleCount;
            return width <= 2 ? 0 : (width - 3);
        }
    }


    public class TabThicknessConverter : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Gives each visible tab a 1-unit side border toward its neighbours. Unlike
            // TabSizeConverter, only Visible tabs count here, so Hidden tabs are skipped.
            var tabControl = values[0] as TabControl;

            if (tabControl == null)
            {
                return Binding.DoNothing;
            }
            var tabItem = values[1] as TabItem;
            if (tabItem == null)
            {
                return Binding.DoNothing;
            }
            var index = -1;
            var totalVisibleItem = 0;
            TabItem currentItem;
            foreach (var item in tabControl.Items)
            {
                currentItem = item is TabItem
                                  ? (TabItem) item
                                  : (TabItem) tabControl.ItemContainerGenerator.ContainerFromItem(item);
                if (currentItem.Visibility == Visibility.Visible)
                {
                    totalVisibleItem++;
                    if (currentItem == tabItem)
                    {
                        index = totalVisibleItem - 1;
                    }
                }
            }

            // A tab that is not visible or not in this control leaves the target unchanged.
            if (totalVisibleItem == 0 || index == -1)
            {
                return Binding.DoNothing;
            }

            // First tab gets the right side only, last tab the left side only, middle tabs both. A
            // single visible tab is index 0 and gets the first-tab value.
            if (index == 0)
            {
                return new Thickness(0, 0, 1, 0);
            }
            if (index == totalVisibleItem - 1)
            {
                return new Thickness(1, 0, 0, 0);
            }
            return new Thickness(1, 0, 1, 0);
        }
    }

    public class ItemsNumToVisibilityConvertor : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var num = (int) value;
            // Zero hides but keeps layout space (Hidden, not Collapsed). Negative counts show.
            if (num == 0)
            {
                return Visibility.Hidden;
            }
            return Visibility.Visible;
        }
    }
    public class ReversedItemsNumToVisibilityConvertor : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var num = (int)value;
            // Only exactly zero shows.
            if (num != 0)
            {
                return Visibility.Hidden;
            }
            return Visibility.Visible;
        }
    }


    public class UnreadMessageCountVisibilityConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                // Parses the value's text, so any type whose string form is an integer works.
                // Null, non-numeric or out-of-range text hides via the catch, as do counts below
                // 1.
                int count = Int32.Parse(value.ToString());
                if (count < 1)
                {
                    return Visibility.Hidden;
                }
            }
            catch (Exception)
            {
                return Visibility.Hidden;
            }
             return Visibility.Visible;
        }
    }

    public class OnlineStatusImageConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            BitmapImage converted = null;
            // Value must be a UserOnlineStatus; this cast sits outside the try, so a wrong type
            // throws.
            var mod = (global::SmartMonkey.Common.UserOnlineStatus) value;
            try
            {

                switch (mod)
                {
                    case global::SmartMonkey.Common.UserOnlineStatus.Offline:
                        converted = new BitmapImage(new Uri("../Resources/user_status_offline.png", UriKind.Relative));
                        break;
                    case global::SmartMonkey.Common.UserOnlineStatus.Busy:
                        converted = new BitmapImage(new Uri("../Resources/user_status_busy.png", UriKind.Relative));
                        break;
                    case global::SmartMonkey.Common.UserOnlineStatus.Available:
                        converted = new BitmapImage(new Uri("../Resources/user_status_active.png", UriKind.Relative));
                        break;
                    case global::SmartMonkey.Common.UserOnlineStatus.InAChat:
                        converted = new BitmapImage(new Uri("../Resources/user_status_inachat.png", UriKind.Relative));
                        break;
                    default:
                        // Any status not listed gets the offline icon.
                        converted = new BitmapImage(new Uri("../Resources/user_status_offline.png", UriKind.Relative));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(OnlineStatusImageConverter), ex.ToString(), ex);
                // On failure the warning is logged and null is returned, so no image is shown.
                converted = null;
            }
           
            return converted;
        }
    }

    public class ShowUnreadMarkConverter : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var visibility = Visibility.Hidden;
            // Values are [contact id, unread cache]. If either is missing the mark stays hidden.
            var contactId = value[0] as string;
            var unreadMessageCache = value[1] as Autodesk.SmartMonkey.DB.UnreadMessageCache;
            if (contactId != null && unreadMessageCache != null)
            {
                visibility = unreadMessageCache[contactId] > 0 ? Visibility.Visible : Visibility.Hidden;
            }
            return visibility;
        }
    }

    public class ShowUnreadMessageNumberConverter : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var contactId = value[0] as string;
            var unreadMessageCache = value[1] as Autodesk.SmartMonkey.DB.UnreadMessageCache;
            if (contactId != null && unreadMessageCache != null)
            {
                // Counts above 9 show as "9+". Example: 12 gives "9+", 9 gives "9". Missing input
                // gives "0".
                return unreadMessageCache[contactId] > 9 ? "9+" : unreadMessageCache[contactId].ToString();
            }
            return "0";
        }
    } 
}
