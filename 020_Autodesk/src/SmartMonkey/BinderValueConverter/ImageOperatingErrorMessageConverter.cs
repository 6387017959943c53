/*
 * Turns an image send or save status into the localized failure message shown for it. Sending and
 * download errors each get their own text, other statuses give an empty string, and null leaves
 * the target unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class ImageOperatingErrorMessageConverter : ValueDontConvertbackConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
			{
				return Binding.DoNothing;
			}

			// The value must be a boxed SendOrSaveStatus for this unboxing to succeed.
			SendOrSaveStatus imgSendOrSaveError = (SendOrSaveStatus)value;
			switch (imgSendOrSaveError)
			{
				case SendOrSaveStatus.SendingError:
					return Resources.Resources.SendImageFailed;
				case SendOrSaveStatus.DownloadError:
					return Resources.Resources.DownloadImageFailed;
				default:
					return string.Empty;
			}
		}
	}
}
