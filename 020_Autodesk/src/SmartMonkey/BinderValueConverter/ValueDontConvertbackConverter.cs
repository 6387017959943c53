/*
 * Maps bools and categories to Visibility for bindings.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class BoolToVisibility : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visible = (bool)value;

            if (visible)
            {
                return Visibility.Visible;
            }

            // Collapsed rather than Hidden, so the element also gives up its layout space.
            return Visibility.Collapsed;
        }
    }

    public class CategoryToVisibility : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a CategoryDecorator, null included, is hidden.
            var category = value as DBAPI.CategoryDecorator;
            if (category == null)
            {
                return Visibility.Collapsed;
            }
            // The uncategorized category is hidden as well; every other category is visible.
            return  Utility.CategoryUtilities.IsUncategorizedCategory(category.CategoryId) ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public class ReverseBoolToVisibility : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visible = (bool)value;

            // The inverse of BoolToVisibility: true collapses and false shows.
            return visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
