/*
 * Holds one-way converters for user presence, message times and sender checks. Each class casts or
 * compares its binding value and returns a brush, a bool or a formatted string.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class OnLineStatusColorConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var state = (UserOnlineStatus) value;
            // The default brush applies to every status that is not Busy or Offline, such as
            // Available or InAChat.
            var brush = new SolidColorBrush(Color.FromRgb(119,189,13));
            switch (state)
            {
                case UserOnlineStatus.Busy:
                    brush.Color = Color.FromRgb(204,0,0);
                    break;
                case UserOnlineStatus.Offline:
                    brush.Color = Color.FromRgb(153,153,153);
                    break;
            }
            return brush;
        }
    }

    public class IsOnlineConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var state = (UserOnlineStatus)value;
            // Only Available and Busy count as online. Offline, InAChat and any other status give
            // false.
            return state == UserOnlineStatus.Available || state == UserOnlineStatus.Busy;
            
        }
    }

    public class UtcToLocalTimeConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var dateTimeInfo = DateTimeFormatInfo.CurrentInfo;
            // A non-DateTime value, including a boxed string, gives an empty string rather than an
            // exception.
            if (dateTimeInfo == null) return string.Empty;
            if (value.GetType() != typeof(DateTime)) return string.Empty;
            var dateTime = (DateTime)value;

            // Today's times show the localized "Today" word and the short local time; other days
            // show the short local date and time. IsToday receives the value before ToLocalTime is
            // applied.
            return string.Format("{0} {1}", Utility.DateTimeUtil.IsToday(dateTime) ? Resources.Resources.Today : dateTime.ToLocalTime().ToString(dateTimeInfo.ShortDatePattern),
                                                                 dateTime.ToLocalTime().ToString(dateTimeInfo.ShortTimePattern));
        }
    }

    public class ActivityTimeConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {           
            if (value == null)
            {
                return string.Empty;
            }

            var dateTimeInfo = DateTimeFormatInfo.CurrentInfo;
            if (dateTimeInfo == null) return string.Empty;
            if (value.GetType() != typeof(DateTime)) return string.Empty;
            var dateTime = (DateTime)value;


            return Utility.DateTimeUtil.FormatShortDateTime(dateTime);

        }
    }

    public class IsSentByMyselfConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Compares the value's string form with the current user id. The next class returns
            // the exact opposite.
            return value.ToString() == DBAPI.UserService.GetCurrentUserId();           
        }
    }
    public class ReverseIsSentByMyselfConvertor : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString() !=  DBAPI.UserService.GetCurrentUserId();
        }
    }

    public class IsUIDisabledConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True for any non-null value, whatever its content.
            return value != null;
        }
    }
}
