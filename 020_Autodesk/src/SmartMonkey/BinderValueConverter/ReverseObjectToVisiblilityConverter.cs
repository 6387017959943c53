/*
 * Shows an element only while its bound value is null and collapses it for any non-null value.
 */
using System;
using System.Windows;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class ReverseObjectToVisiblilityConverter : ValueDontConvertbackConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return Visibility.Visible;
			}

			return Visibility.Collapsed;
		}
	}
}
