/*
 * Maps a user's online status to a localized label. Only Busy and Available get text; Offline,
 * InAChat and any other status show an empty string.
 */
using System;
using System.Globalization;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class UserOnlineStatusTextConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null value leaves the target unchanged instead of failing the cast below.
                return System.Windows.Data.Binding.DoNothing;
            }
            var status = (global::SmartMonkey.Common.UserOnlineStatus)value;
            string displayText = null;
            switch (status)
            {
                case global::SmartMonkey.Common.UserOnlineStatus.Offline:
                    displayText = string.Empty;
                    break;
                case global::SmartMonkey.Common.UserOnlineStatus.Busy:
                    displayText = Resources.Resources.BusyStatusText;
                    break;
                case global::SmartMonkey.Common.UserOnlineStatus.Available:
                    displayText = Resources.Resources.AvailableStatusText;
                    break;
                case global::SmartMonkey.Common.UserOnlineStatus.InAChat:
                    displayText = string.Empty;
                    break;
                default:
                    displayText = string.Empty;
                    break;
            }
            return displayText;
        }
    }
}
