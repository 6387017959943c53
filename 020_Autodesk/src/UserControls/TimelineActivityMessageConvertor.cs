/*
 * Turns an activity verb into the English phrase shown in a timeline entry. Follow, join and quit
 * get fixed text, three other verbs yield an empty string, and any verb not listed throws
 * NotSupportedException naming it.
 */
using System;
using System.Globalization;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.BinderValueConverter;
using SmartMonkey.Common;
using System.Windows;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.UserControls
{
    public class TimelineActivityMessageConvertor : ValueDontConvertbackConverter
    {
        public override object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed ActivityVerb; unboxing null throws NullReferenceException.
            ActivityVerb verb = (ActivityVerb)value;
            // Stays empty for the verbs that fall through without text.
            string result = string.Empty;

            switch (verb)
            {
                case ActivityVerb.Follow:
                    result = "Connected with";
                    break;
                case ActivityVerb.Jion:
                    result = "Joined project";
                    break;
                case ActivityVerb.Quit:
                    result = "Quited project";
                    break;
                case ActivityVerb.Unfollow:
                // Unfollow, Create and Update share this empty case, so they show no phrase
                // instead of failing.
                case ActivityVerb.Create:
                case ActivityVerb.Update:
                    break;
                default:
                    // A newly added enum member fails here in the view until a case is written for
                    // it.
                    throw new NotSupportedException(string.Format("{0} is not supported activity verb.", verb.ToString()));
            }

            return result;
        }

    }
}
