/*
 * Picks a brush for a timeline entry's subject. When the value is an ActivityObjectDTO whose id
 * the data cache cannot resolve to a user or project, it returns black. Null, any other type, or a
 * resolved object get a new solid brush of RGB 50,190,236.
 */
using System;
using System.Globalization;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.BinderValueConverter;
using System.Windows;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Resources;
using System.Windows.Media;

namespace Autodesk.UserControls
{
    public class TimelineDecoratorToColorConvertor : ValueDontConvertbackConverter
    {
        public override object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
               return new SolidColorBrush(Color.FromRgb((byte)50, (byte)190, (byte)236));

            ActivityObjectDTO activityObj = value as ActivityObjectDTO;
            if (activityObj != null)
            {
                // Looks up by the current user's id and the activity object's id, so the result
                // depends on what the cache holds for that user when the binding runs.
                object userOrProjectObject = MonkeyDataCacheManager.GetUserOrProjectById(UserService.GetCurrentUserId(), activityObj.Id);

                // A missing entry is the only case drawn in black.
                if(userOrProjectObject == null)
                    return Brushes.Black;
            }

            return new SolidColorBrush(Color.FromRgb((byte)50, (byte)190, (byte)236));
        }

    }
}
