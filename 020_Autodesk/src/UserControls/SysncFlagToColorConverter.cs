/*
 * Chooses a brush for a multi-binding from an activity's sync state. Canceled activities get a new
 * solid brush built from RGB 66,66,66, and every other state gets a shared brush parsed once from
 * a hex string.
 */
using System;
using System.Globalization;
using Autodesk.SmartMonkey.DBAPI;
using System.Windows.Media;
using SmartMonkey.Common;
using Autodesk.SmartMonkey.BinderValueConverter;
using System.Windows;

namespace Autodesk.UserControls
{
    public class SysncFlagToColorConverter  : MultiValueDontConvertbackConverter
    {

        private static readonly object s_darkGrey = new BrushConverter().ConvertFrom("#666666");

        public override object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // The first bound value must be the sync state and the second an availability status,
            // or the cast throws.
            ActivityComplementState syncFlag = (ActivityComplementState)values[0];
            AvailabilityStatus status = (AvailabilityStatus)values[1];
            
            if (syncFlag == ActivityComplementState.Canceled)
                return new SolidColorBrush(Color.FromRgb((byte)66, (byte)66, (byte)66));
            
            // Created once at type load and reused by all rows.
            return s_darkGrey;
        }
    }
}
