/*
 * Turns a playing flag into an image for an animation. When the bound bool is true and the
 * converter parameter names an image, that image is loaded; otherwise the target keeps its current
 * value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using WpfAnimatedGif;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Resources;
namespace Autodesk.SmartMonkey.BinderValueConverter
{
    public class AnimationGifConverter : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return Binding.DoNothing;
            }

            // Unboxing requires the bound value to be a bool; any other type throws
            // InvalidCastException.
            bool isPlaying = (bool)value;
            string resourceKey = parameter as string;

            if (isPlaying && !string.IsNullOrEmpty(resourceKey))
            { 
                // ImageSourceConverter parses the string as an image URI, such as a pack or
                // relative path.
                return (new ImageSourceConverter()).ConvertFromString(resourceKey);
            }

            return Binding.DoNothing;
        }
    }
}
