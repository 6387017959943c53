/*
 * Multi-binding converter that turns an activity's save state and availability status into a
 * localized status message. Only one direction is supported, as the base class name indicates.
 */
using System;
using SmartMonkey.Common;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.BinderValueConverter;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.UserControls
{
    public class ActivityState2DescriptionConvertor : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values,
             Type targetType,
             object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects the state in values[0] and the availability in values[1]. The unboxing casts
            // throw if either value is of another type.
            ActivityComplementState complementState = (ActivityComplementState)values[0];
            AvailabilityStatus availablityStatus = (AvailabilityStatus)values[1];

            switch (complementState)
            {
                case ActivityComplementState.SaveMyselfStart:
                    // A save that has started but whose availability is Doubtful is reported as
                    // taking too long instead of as syncing.
                    return availablityStatus == AvailabilityStatus.Doubtful ? Resources.SyncTimeTooLong : Resources.SyncingNow;

                case ActivityComplementState.SaveMyselfFailed:
                    return Resources.SaveFailed;

                case ActivityComplementState.SaveMyselfCompletely:
                    return Resources.SaveCompleted;

                case ActivityComplementState.SaveMyselfCanceled:
                    return Resources.SaveCanceled;

                default:
                    // Every other state gives an empty string, so the bound text shows nothing.
                    return string.Empty;
            }
        }   
    }
}
