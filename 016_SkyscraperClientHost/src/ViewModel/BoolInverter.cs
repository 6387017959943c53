/*
 * Converts between an enum value and a bool for the single enum member named in the converter
 * parameter.
 */
using System;
using System.Windows.Data;

namespace SkyscraperClientHost.ViewModel
{
    public class BoolInverter : IValueConverter
    {
        /// <summary>
        /// Returns true when the bound value equals the member named by the parameter, so value
        /// Disabled with parameter "Disabled" gives true and with "Enabled" gives false; a missing
        /// parameter or an undefined value yields UnsetValue.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
        var parameterString = parameter as string;
        if (parameterString == null)
            return System.Windows.DependencyProperty.UnsetValue;

        if (!Enum.IsDefined(value.GetType(), value))
            return System.Windows.DependencyProperty.UnsetValue;

        object parameterValue = Enum.Parse(value.GetType(), parameterString);

        return parameterValue.Equals(value);
        }

        /// <summary>
        /// Ignores the incoming value and returns the member named by the parameter, parsed into
        /// the target enum type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
        var parameterString = parameter as string;
        if (parameterString == null)
            return System.Windows.DependencyProperty.UnsetValue;

        return Enum.Parse(targetType, parameterString);
        }
        }
}
