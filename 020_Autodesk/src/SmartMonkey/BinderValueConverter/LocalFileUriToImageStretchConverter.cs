/*
 * Picks how an image bound to a local file path is stretched. A file that exists and has content
 * is scaled uniformly; a missing or empty file gets Stretch.None.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Autodesk.SmartMonkey.DBAPI;
using System.IO;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
	public class LocalFileUriToImageStretchConverter : ValueDontConvertbackConverter
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return Binding.DoNothing;
            }

            try
            {
                // The path comes from the value's ToString, so any bound type whose string is a
                // path works.
                FileInfo fileInfo = new FileInfo(value.ToString());

                //If file info is not exist or file length is 0,return Stretch.None to display old image.
                if (!fileInfo.Exists || fileInfo.Length == 0)
                {
                    return Stretch.None;
                }
                else
                {
                    return Stretch.Uniform;
                }
            }
            catch (IOException exception)
            {
                // IO errors are logged and then treated like a missing file.
                LogUtilities.LogWarn(this, exception.Message, exception);
                return Stretch.None;
            }
		}
	}
}
