/*
 * Produces the display name for a timeline entry's subject. It returns the localized "me" string
 * when the ActivityObjectDTO's id equals the signed-in profile's id, and the object's display name
 * otherwise. Null or non-DTO values give an empty string.
 */
using System;
using System.Globalization;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.BinderValueConverter;
using System.Windows;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.UserControls
{
    public class TimelineDecoratorToNameConvertor : ValueDontConvertbackConverter
    {
        public override object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            ActivityObjectDTO activityObj = value as ActivityObjectDTO;
            if (activityObj != null)
            {
                // The profile id is turned into a string first because the DTO id is compared as a
                // string; the comparison is ordinal and case-sensitive.
                if (UserService.GetInstance().Profile.Id.ToString() == activityObj.Id)
                    return Autodesk.SmartMonkey.Resources.Resources.StringMe;
                else
                    return activityObj.DisplayName;
            }
            else
                return string.Empty;
        }
    }
}
