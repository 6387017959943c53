/*
 * Defines a button that shows a notification icon with a count text, an optional animated GIF and
 * a storyboard animation. Setting IconSource finds the image named imgNotification in the applied
 * template and, for GIF sources only, hands the bitmap to WpfAnimatedGif's ImageBehavior. The
 * storyboard is taken from the control's resources at construction, and the two public methods
 * start or stop it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Autodesk.SmartMonkey.Utility;
using WpfAnimatedGif;

namespace Autodesk.UserControls 
{
    /// <summary>
    /// Interaction logic for NotificationIcon.xaml
    /// </summary>
    public partial class NotificationIcon : Button
    {
        public static readonly DependencyProperty NotificationCountProperty =
            DependencyProperty.Register("NotificationCount", typeof(string),
            typeof(NotificationIcon), new PropertyMetadata(string.Empty));

        public string NotificationCount
        {
            get { return (string)GetValue(NotificationCountProperty); }
            set { SetValue(NotificationCountProperty, value); }
        }

        /// <summary>
        /// Runs on every change of IconSource. It returns without effect when no element named
        /// imgNotification is found or when the new value is not a BitmapImage.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(BitmapImage),
            typeof(NotificationIcon), new PropertyMetadata(null, (d, e) =>
            {
                NotificationIcon thisControl = d as NotificationIcon;
                if (null == thisControl)
                    return;

                Image image = thisControl.Template.FindName("imgNotification", thisControl) as Image;
                if (null == image)
                    return;

                BitmapImage bitImage = e.NewValue as BitmapImage;
                if (null == bitImage)
                    return;

                if (FileUtilities.IsGifImage(bitImage.UriSource.ToString()))
                {
                    // Clearing the animated source first makes the attached value change even when
                    // the same bitmap is set again, so the animation is set up anew.
                    ImageBehavior.SetAnimatedSource(image, null);
                    ImageBehavior.SetAnimatedSource(image, bitImage);
                }                  
            }));

        public BitmapImage IconSource
        {
            get { return (BitmapImage)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        /// <summary>
        /// Both visibility properties default to Hidden, which keeps their layout space while they
        /// are not drawn.
        /// </summary>
        public static readonly DependencyProperty MessageBoxVisibilityProperty =
            DependencyProperty.Register("MessageBoxVisibility", typeof(Visibility),
            typeof(NotificationIcon), new PropertyMetadata(Visibility.Hidden));

        public Visibility MessageBoxVisibility
        {
            get { return (Visibility)GetValue(MessageBoxVisibilityProperty); }
            set { SetValue(MessageBoxVisibilityProperty, value); }
        }

        public static readonly DependencyProperty WorkSharingIconVisibilityProperty =
            DependencyProperty.Register("WorkSharingIconVisibility", typeof(Visibility),
            typeof(NotificationIcon), new PropertyMetadata(Visibility.Hidden));

        public Visibility WorkSharingIconVisibility
        {
            get { return (Visibility)GetValue(WorkSharingIconVisibilityProperty); }
            set { SetValue(WorkSharingIconVisibilityProperty, value); }
        }
        
        /// <summary>
        /// Looked up once. A resource under that key that is not a Storyboard leaves this null, and
        /// both methods below then do nothing.
        /// </summary>
        Storyboard board;
        public NotificationIcon()
        {
            InitializeComponent();

            board = this.FindResource("notificationStoryBoard") as Storyboard;
        }

        public void PlayStoryBoard()
        {
            if (board!=null)
            {
                board.Begin();
            }
        }

        public void StopStoryBoard()
        {
            if (board!=null)
            {
                board.Stop();
            }
        }

        private void OnStoryBoardCompleted(object sender, EventArgs e)
        {
        }
    }
}
