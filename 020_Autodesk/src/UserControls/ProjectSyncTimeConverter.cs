/*
 * Formats a sync time for display. The value's text is parsed as a DateTime, shortened by
 * DateTimeUtil and inserted into the SyncProjectTimeFormat resource string. If this fails, for
 * example on a null or unparsable value, a warning is logged and the original value is returned
 * unchanged.
 */
using System;
using System.Globalization;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.BinderValueConverter;

namespace Autodesk.UserControls
{
    public class ProjectSyncTimeConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
               // DateTime.Parse without a format provider reads the text using the current
               // culture.
               DateTime time = DateTime.Parse(value.ToString());
               string timeString = DateTimeUtil.FormatShortDateTime(time);

                return string.Format(Resources.SyncProjectTimeFormat, timeString);
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(this, e.ToString(), e);
                return value;
            }
        }
    }
}
