/*
 * Holds two multi-binding converters that show a member's save activity only when two bound
 * strings match. Both need exactly three values. The first two are compared as strings. The third
 * is either an activity state, which picks the tooltip text, or a DateTime, which is formatted for
 * display. On a mismatch or unexpected input, each converter returns an empty string.
 */
using System;
using System.Globalization;
using Autodesk.SmartMonkey.BinderValueConverter;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Resources;
using SmartMonkey.Common;
using System.Linq;
using System.Windows;

namespace Autodesk.UserControls
{
    class MemberActivityConverter : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string tooltip = string.Empty;
            try
            {
                if (values != null && values.Count() == 3)
                {
                    // If both strings were unset, both as-casts would give null and a == b would
                    // hold; this check keeps that case from being treated as a match.
                    if (values.All(x => x != DependencyProperty.UnsetValue))
                    {
                        string a = values[0] as string;
                        string b = values[1] as string;
                        ActivityComplementState state = default(ActivityComplementState);
                        // The state is parsed from the third value's ToString, so both the enum
                        // value and its name as text work; text that does not parse leaves the
                        // tooltip empty.
                        if (a == b && values[2] != null && Enum.TryParse<ActivityComplementState>(values[2].ToString(), out state))
                        {
                            // Any state value not listed below leaves the tooltip empty.
                            switch (state)
                            {
                                case ActivityComplementState.Saving:
                                    tooltip = Resources.SyncingNow;
                                    break;

                                case ActivityComplementState.Canceled:
                                    tooltip = Resources.SaveCanceled;
                                    break;

                                case ActivityComplementState.Completed:
                                    tooltip = Resources.SaveCompleted;
                                    break;

                                case ActivityComplementState.Failed:
                                    tooltip = Resources.SaveFailed;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and the tooltip falls back to empty instead of breaking the
                // binding.
                LogUtilities.LogWarn(this, e.Message, e);
            }

            return tooltip;
        }
    }

    class MemberActivityTimeConverter : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string timeString = string.Empty;

            if (values != null && values.Count() == 3)
            {
                string a = values[0] as string;
                string b = values[1] as string;
                // UnsetValue is not checked here, but it fails the DateTime test and gives an
                // empty result; two null strings still count as a match.
                if (a == b && values[2] is DateTime)
                {
                    DateTime time = (DateTime)values[2];
                    timeString = DateTimeUtil.FormatShortDateTime(time);
                }
            }

            return timeString;
        }
    }
}
