/*
 * Picks a row background for a multi-binding from an activity's sync state and an account
 * availability status. It returns one shared brush, parsed once from a hex string, when the
 * activity is processing and the account is available, and the white system brush otherwise.
 */
using System;
using System.Globalization;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.BinderValueConverter;
using System.Windows;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Resources;
using System.Windows.Media;
using SmartMonkey.Common;

namespace Autodesk.UserControls
{
    public class ActivityBackgroundConvertor : MultiValueDontConvertbackConverter
    {
        /// <summary>
        /// Parsed once at type load and shared by every conversion, so repeated bindings do not
        /// parse the string again.
        /// </summary>
        private static readonly object s_lightYellow = new BrushConverter().ConvertFrom("#fef7da");

        public override object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must supply at least two values in this order: sync state first,
            // availability status second.
            ActivityComplementState syncFlag = (ActivityComplementState)values[0];
            AvailabilityStatus accountStatus = (AvailabilityStatus)values[1];

            if (syncFlag == ActivityComplementState.Processing && accountStatus == AvailabilityStatus.Available)
                return s_lightYellow;
            else
                return Brushes.White;
        }
    }
}
