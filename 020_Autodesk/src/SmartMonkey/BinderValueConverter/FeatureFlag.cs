/*
 * Reports whether the configuration entry named by the converter parameter equals "1". The bound
 * value is ignored, so a missing parameter or any other configured value gives false.
 */
using System;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class FeatureFlag : ValueDontConvertbackConverter
    {
        private static readonly string Flag_On = "1";

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string feature = parameter as string;

            return (!string.IsNullOrEmpty(feature) && (CommonUtilities.GetConfigureValue(feature) == Flag_On ));
        }
    }
}
