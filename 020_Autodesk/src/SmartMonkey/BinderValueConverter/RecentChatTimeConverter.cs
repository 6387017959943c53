/*
 * Formats a chat timestamp in local time as the long time followed by the long date, using the
 * current culture.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class RecentChatTimeConverter :  ValueDontConvertbackConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return Binding.DoNothing;
			}

            DateTime time = (DateTime)value;
            // ToLocalTime treats a DateTime of Unspecified kind as UTC.
            time = time.ToLocalTime();

			return time.ToLongTimeString() + " " + time.ToLongDateString();
		}
	}
}
