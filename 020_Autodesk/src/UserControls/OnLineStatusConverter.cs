/*
 * Maps a SmCommon.UserOnlineStatus value to a status icon for WPF binding. Offline and Busy get
 * their own images, and every other value gets the active icon. The result is a BitmapImage built
 * from a relative resource path.
 */
using System;
using System.Windows.Data;
using SMCommon = SmartMonkey.Common;
using System.Windows.Media.Imaging;

namespace Autodesk.UserControls
{
    public class OnLineStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the bound value is null or is not this enum type.
            SMCommon.UserOnlineStatus userOnlineStatus = (SMCommon.UserOnlineStatus)value;
            // This is the default for every status not matched below.
            String imageSource = "../Resources/user_status_active.png";

            switch (userOnlineStatus)
            {
                case SMCommon.UserOnlineStatus.Offline:
                    imageSource = "../Resources/user_status_offline.png";
                    break;
                case SMCommon.UserOnlineStatus.Busy:
                    imageSource = "../Resources/user_status_busy.png";
                    break;
            }

            return new BitmapImage(new Uri(imageSource, UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
