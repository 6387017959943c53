/*
 * Gives true when the converter parameter is missing or its configuration entry is anything other
 * than "1". It gives false only when that entry equals "1", and the bound value is ignored.
 */
using System;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class ReverseFeatureFlag : ValueDontConvertbackConverter
    {
        private static readonly string Flag_On = "1";

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string feature = parameter as string;

            return (string.IsNullOrEmpty(feature) || (CommonUtilities.GetConfigureValue(feature) != Flag_On ));
        }
    }
}
