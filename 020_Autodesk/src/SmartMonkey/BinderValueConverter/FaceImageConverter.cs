/*
 * Maps a bound face image path to an image through the shared head image cache. A missing or blank
 * path is replaced with a default header icon, and IO failures are logged as warnings and leave
 * the target unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Autodesk.SmartMonkey.DBAPI;
using System.IO;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class FaceImageConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var faceImg = value as string;

            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                // Relative resource path used for users who have no face image.
                faceImg = "../Resources/Header/user_X25.png";
            }

            try
            {
                return HeadImageCache.GetHeadImage(faceImg);
            }
            catch (IOException exception)
            {
                LogUtilities.LogWarn(this, exception.Message, exception);
                return Binding.DoNothing;
            }
        }
    }
}
