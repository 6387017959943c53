/*
 * Turns bound strings into images or shortened names for display.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class LocalFileUriToImageConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A null or blank path returns Binding.DoNothing, so the target keeps its current
            // value.
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return System.Windows.Data.Binding.DoNothing;
            }

            try
            {
                var fileInfo = new FileInfo(value.ToString());
                // A missing or zero-length file gets a relative path to a fallback image instead
                // of a bitmap.
                if (!fileInfo.Exists || fileInfo.Length == 0)
                {
                    return "../Resources/image_not_found.png";
                }

                // RelativeOrAbsolute accepts both plain file paths and relative ones.
                var bitmap = new BitmapImage(new Uri(value.ToString(), UriKind.RelativeOrAbsolute));
                return bitmap;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message, ex);
                return "../Resources/image_not_found.png";
            }
        }
    }
    public class UriToImageConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return System.Windows.Data.Binding.DoNothing;
            }

            // This Uri constructor requires an absolute URI, and failures are not caught here.
            var bitmap = new BitmapImage(new Uri(value.ToString()));
            return bitmap;
        }
    }

 

    public class ShortNameConverter : ValueDontConvertbackConverter
    {
        private static readonly int AllowedLength = 8;
        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string strName = value.ToString();
				
                // Names longer than 8 characters keep 7 and gain a dot, so the total stays 8:
                // "Operations" becomes "Operati.".
                if (strName.Length > AllowedLength)
                    strName = strName.Substring(0, AllowedLength-1) + ".";
				
                return strName;
            }
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
