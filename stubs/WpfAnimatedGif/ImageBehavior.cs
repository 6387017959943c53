// Stand-in for WpfAnimatedGif (not served): the attached AnimatedSource property. It shows the image in the
// Image it is set on, without playing the GIF's frames.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
            "AnimatedSource", typeof(ImageSource), typeof(ImageBehavior),
            new PropertyMetadata(null, (d, e) => ((Image)d).Source = (ImageSource)e.NewValue));

        public static ImageSource GetAnimatedSource(Image image)
        {
            return (ImageSource)image.GetValue(AnimatedSourceProperty);
        }

        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }
    }
}
