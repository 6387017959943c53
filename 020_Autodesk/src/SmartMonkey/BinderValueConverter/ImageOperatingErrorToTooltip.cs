/*
 * Supplies the tooltip for a failed image transfer from the localized resources: resend text for a
 * sending error and redownload text for a download error.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class ImageOperatingErrorToTooltip : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return Binding.DoNothing;
            }

            // Unboxing requires a SendOrSaveStatus value, and statuses other than the two errors
            // give an empty tooltip.
            SendOrSaveStatus imgSendOrSaveError = (SendOrSaveStatus)value;
            switch (imgSendOrSaveError)
            {
                case SendOrSaveStatus.SendingError:
                    return Resources.Resources.ResendImageTooltip;
                case SendOrSaveStatus.DownloadError:
                    return Resources.Resources.RedownloadTooltip;
                default:
                    return string.Empty;
            }
        }
    }
}
