/*
 * Shows the retry element only while an image transfer is in a sending or download error state and
 * collapses it for every other status. Null input leaves the target unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class ImageOperatingErrorToVisibility : ValueDontConvertbackConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
			{
				return Binding.DoNothing;
			}

			SendOrSaveStatus imgSendOrSaveError = (SendOrSaveStatus)value;
			if (imgSendOrSaveError == SendOrSaveStatus.SendingError || imgSendOrSaveError == SendOrSaveStatus.DownloadError)
			{
				return Visibility.Visible;
			}
			
			return Visibility.Collapsed;
		}
	}
}
