/*
 * Chains converters declared as list items. Each converter's output is the next one's input, in
 * list order. An empty group returns the value unchanged. Converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Linq;

namespace Autodesk.SmartMonkey.BinderValueConverter
{

    public class ValueConverterGroup : List<IValueConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same target type, parameter and culture are passed to every step, not just the
            // last one.
            return this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
