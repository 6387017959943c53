/*
 * Value converters for a timeline view. One maps a filter type to a help image, one chooses a
 * message depending on whether the user is in a project, and one decides whether the timeline
 * title is shown. The two IValueConverter classes work one way only, and their ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;
using SmartMonkey.Common;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.UserControls
{
    public class TimeLineTypeToHelpImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                                object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is not a TimelineFilterType.
            TimelineFilterType type = (TimelineFilterType)value;
            // Each of the three listed types gets a new BitmapImage built from the same relative
            // resource path. Any other value returns null, so no image is shown.
            if (type == TimelineFilterType.EMPTY)
            {
                return new BitmapImage(new Uri("../Resources/Timeline_zeroState.png", UriKind.Relative));
            }
            else if (type == TimelineFilterType.ALL_PROJECT_ACTIVITY)
            {
                return new BitmapImage(new Uri("../Resources/Timeline_zeroState.png", UriKind.Relative));
            }
            else if (type == TimelineFilterType.MY_ACTIVITY)
            {
                return new BitmapImage(new Uri("../Resources/Timeline_zeroState.png", UriKind.Relative));
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class NoActivityMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                                object parameter, CultureInfo culture)
        {
            // Expects a boxed bool. False means the user is not in a project and yields
            // CannotSeeTimelineCaption.
            bool inProject = (bool)value;
            if (!inProject)
            {
                return Resources.CannotSeeTimelineCaption;
            }
            else
            {
                return Resources.NoActivityMessage;
            }
        }

        public object ConvertBack(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class TimelineTitleVisibilityConverter : Autodesk.SmartMonkey.BinderValueConverter.MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values,
                                Type targetType,
                                object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A title that is not a string becomes null through "as" and is then collapsed
                // like a blank one.
                string title = values[0] as string;
                TimelineFilterType filterType = (TimelineFilterType)values[1];

                // Example: title "Project" with a non-EMPTY filter is Visible, while "  " or an
                // EMPTY filter is Collapsed.
                if (filterType == TimelineFilterType.EMPTY || string.IsNullOrWhiteSpace(title))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
            catch (InvalidCastException)
            {
                // A wrong-typed filter value collapses the title instead of failing the binding.
                return Visibility.Collapsed;
            }
        }
    }
}
