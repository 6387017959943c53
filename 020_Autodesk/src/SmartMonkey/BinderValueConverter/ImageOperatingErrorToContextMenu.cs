/*
 * Picks the localized context menu header for retrying a failed image transfer. A sending error
 * offers resend, a download error offers redownload, any other status gives an empty header, and
 * null input leaves the target unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class ImageOperatingErrorToContextMenu : ValueDontConvertbackConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
			{
				return Binding.DoNothing;
			}

			SendOrSaveStatus imgSendOrSaveError = (SendOrSaveStatus)value;
			switch (imgSendOrSaveError)
			{
				case SendOrSaveStatus.SendingError:
					return Resources.Resources.MenuHeaderResendFile;
				case SendOrSaveStatus.DownloadError:
					return Resources.Resources.MenuHeaderRedownloadFile;
				default:
					return string.Empty;
			}
		}
	}
}
