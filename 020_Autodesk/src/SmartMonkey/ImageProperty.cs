/*
 * Adds an attached FallbackSource property for Image elements. When the property is set on an
 * Image, a handler is hooked to ImageFailed, so that a failed load replaces Source with the
 * fallback image. On any other element the value is stored but has no effect.
 */
namespace Autodesk.SmartMonkey
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Override to the Image Or Image State.
    /// </summary>
    public class ImageProperty
    {
        public static readonly DependencyProperty FallbackSourceProperty =
            DependencyProperty.RegisterAttached("FallbackSource", typeof(System.Windows.Media.ImageSource), typeof(ImageProperty),
                    new PropertyMetadata(null, (s, e) =>
                    {
                        Image img = s as Image;
                        if (img != null)
                        {
                            // Each change of the property attaches one more handler that captures
                            // that change's new value. They run in the order added, so the value
                            // from the latest change is the one left on Source.
                            img.ImageFailed += (param0, param1) =>
                            {
                                img.Source = (System.Windows.Media.ImageSource)(e.NewValue);
                            };
                        }
                    }));

        public static void SetFallbackSource(DependencyObject obj, System.Windows.Media.ImageSource value)
        {
            obj.SetValue(FallbackSourceProperty, value);
        }

        public static System.Windows.Media.ImageSource GetFallbackSource(DependencyObject obj)
        {
            return (System.Windows.Media.ImageSource)obj.GetValue(FallbackSourceProperty);
        }
    }
}
