/*
 * Translates the two fixed timeline tab keys into localized captions and returns any other
 * non-blank key unchanged. A blank key leaves the target as it is.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class TimelineFilterNameConvertor : ValueDontConvertbackConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var tabKeyValue = value as string;

			if (string.IsNullOrWhiteSpace(tabKeyValue))
			{
				return Binding.DoNothing;
			}

			// Matching is exact and case sensitive, so "active model" is returned untranslated.
			switch (tabKeyValue)
			{
				case "Active Model":
					tabKeyValue = Resources.Resources.ActiveModelTabCaption;
					break;
				case "Active Project":
					tabKeyValue = Resources.Resources.ActiveProjectTabCaption;
					break;
				default:
					break;
			}

			return tabKeyValue;
		}
	}
}
