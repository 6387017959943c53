using System;
using System.Globalization;
using System.Windows.Data;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    /// <summary>
    /// The base of the one-way converters: a binding never converts their values back.
    /// </summary>
    public abstract class ValueDontConvertbackConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The base of the one-way multi-value converters.
    /// </summary>
    public abstract class MultiValueDontConvertbackConverter : IMultiValueConverter
    {
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
