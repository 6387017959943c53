/*
 * Builds the status line under a posted or saved item from a multi-binding of four values: name,
 * SendOrSaveStatus, an unused third value and the sender id.
 */
using System;
using System.Globalization;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    //currently param is not used!
    public class SendOrSaveStatusConverter : MultiValueDontConvertbackConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other count of values shows nothing.
            if(values == null || values.Length != 4)
            {
                return string.Empty;
            }

            var nameString = (string)values[0];
            var sendOrSaveStatus = (Autodesk.SmartMonkey.DBAPI.SendOrSaveStatus)values[1];
            var senderId = (string)values[3];
            // The signed-in user's id, compared as a string with the sender id.
            var selfId = Autodesk.SmartMonkey.DBAPI.UserService.GetInstance().UserCredential.UserId.ToString();

            var postResultString = string.Empty;
            switch (sendOrSaveStatus)
            {
                case Autodesk.SmartMonkey.DBAPI.SendOrSaveStatus.SendingSuccess:
                    // The localized "you" word replaces the name when the signed-in user sent the
                    // item.
                    postResultString = (string.Format(Resources.Resources.SendStatusSuccessFormat, senderId.Equals(selfId) ? Resources.Resources.StringYou: nameString));
                    break;
                case Autodesk.SmartMonkey.DBAPI.SendOrSaveStatus.SendingError:
                    postResultString = Resources.Resources.SendFailure;
                    break;
                case Autodesk.SmartMonkey.DBAPI.SendOrSaveStatus.SendingPending:
                    postResultString = Resources.Resources.SendStatusWait;
                    break;
                case Autodesk.SmartMonkey.DBAPI.SendOrSaveStatus.SavingSuccess:
                    // A saved item always names the reader as "you"; the name and sender are not
                    // used.
                    postResultString = (string.Format(Resources.Resources.SaveStatusSuccessFormat, Resources.Resources.StringYou));
                    break;
                case Autodesk.SmartMonkey.DBAPI.SendOrSaveStatus.SavingFail:
                    postResultString = Resources.Resources.SaveFailure;
                    break;
                case Autodesk.SmartMonkey.DBAPI.SendOrSaveStatus.SavingPending:
                    postResultString = Resources.Resources.SaveStatusWait;
                    break;
            }
            // A status not listed in the switch gives an empty string.
            return (postResultString);
        }
    }
}
