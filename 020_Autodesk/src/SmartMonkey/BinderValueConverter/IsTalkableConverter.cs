/*
 * Decides whether a conversation can be started with the bound entity id. It gives false for an
 * empty id, for the current user's own id, and for ids the data cache cannot resolve to a user or
 * project for the current user.
 */
using System;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class IsTalkableConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var targetEntityId = value as string;

            if (string.IsNullOrEmpty(targetEntityId))
            {
                return false;
            }

            if (targetEntityId == UserService.GetCurrentUserId())
            {
                return false;
            }

            var entity = MonkeyDataCacheManager.GetUserOrProjectById(UserService.GetCurrentUserId(), targetEntityId);

            if (entity == null)
            {
                return false;
            }
            
            return true;
        }
    }
}
