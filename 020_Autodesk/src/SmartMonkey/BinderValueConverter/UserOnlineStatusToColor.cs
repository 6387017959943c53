/*
 * Picks a text brush from a multi-binding of a conversation object and an online status. Project
 * conversations always get the dark brush. Other conversations get it unless the status is
 * Offline, which gets the grey brush.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using Autodesk.SmartMonkey.ViewModels;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class UserOnlineStatusToColor : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count() != 2)
            {
                // The wrong number of values falls back to the same brush as Offline.
                return new SolidColorBrush(Color.FromRgb(153, 153, 153));
            }
            //if project conversation - return black
            if (values[0].GetType() == typeof(ProjectConversation))
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 51, 51));
            }
            var status = (UserOnlineStatus)(values[1]);
            
                if (status != UserOnlineStatus.Offline)
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 51, 51));
                }
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(153, 153, 153)); 
        }
    }
}
