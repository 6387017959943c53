/*
 * Makes an element visible whenever its bound value is non-null, whatever its type, and collapses
 * it otherwise.
 */
using System;
using System.Windows;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class ObjectToVisiblilityConverter : ValueDontConvertbackConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
			{
				return Visibility.Visible;
			}
			
			return Visibility.Collapsed;
		}
	}
}
