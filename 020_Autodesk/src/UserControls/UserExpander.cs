/*
 * An Expander that carries extra header dependency properties for its template and bindings:
 * header image and its visibility, header alignment, second header text, border flag, highlight
 * state and an environment value. It has no behavior of its own. Each CLR property only forwards
 * to GetValue or SetValue.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Autodesk.UserControls
{
    public class UserExpander : Expander
    {
        /// <summary>
        /// The default image is a single BitmapImage created once with the metadata, pointing at
        /// the offline status icon through a relative URI. Every instance without its own value
        /// shares that image.
        /// </summary>
        public readonly static DependencyProperty HeaderImageProperty = DependencyProperty.Register(@"HeaderImage", typeof(ImageSource), typeof(UserExpander), new FrameworkPropertyMetadata(new BitmapImage(new Uri(@"../Resources/user_status_offline.png", UriKind.Relative))));
        /// <summary>
        /// Defaults to Undefined until a binding or setter supplies an environment.
        /// </summary>
        public readonly static DependencyProperty EnvironmentProperty = DependencyProperty.Register(@"Environment", typeof(Autodesk.SmartMonkey.UserExpanderEnvironment), typeof(UserExpander), new PropertyMetadata(Autodesk.SmartMonkey.UserExpanderEnvironment.Undefined));
        /// <summary>
        /// Stretch by default, so the header fills the available width unless this is changed.
        /// </summary>
        public readonly static DependencyProperty HeaderHorizontalAlignmentProperty = DependencyProperty.Register(@"HeaderHorizontalAlignment", typeof(HorizontalAlignment), typeof(UserExpander), new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));
        /// <summary>
        /// The metadata default is the literal text shown here, which is what appears until a value
        /// is set.
        /// </summary>
        public readonly static DependencyProperty SecondHeaderProperty = DependencyProperty.Register(@"SecondHeader", typeof(string), typeof(UserExpander), new UIPropertyMetadata(@"SecondHeader"));
        /// <summary>
        /// Registered without metadata, so the default is the enum's zero value, Visible.
        /// </summary>
        public readonly static DependencyProperty HeaderImageVisibilityProperty = DependencyProperty.Register(@"HeaderImageVisibility", typeof(Visibility), typeof(UserExpander));
        /// <summary>
        /// Registered without metadata, so the border flag defaults to false.
        /// </summary>
        public readonly static DependencyProperty ShowHeaderBorderProperty = DependencyProperty.Register(@"ShowHeaderBorder", typeof(bool), typeof(UserExpander));
        public readonly static DependencyProperty IsHighlightedProperty = DependencyProperty.Register(@"IsHighlighted", typeof(bool), typeof(UserExpander), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// XAML bindings and styles set these properties through the DependencyProperty directly,
        /// so logic placed in a wrapper's getter or setter would be bypassed.
        /// </summary>
        [Category("Common Properties")]
        public ImageSource HeaderImage
        {
            get
            {
                return (ImageSource)GetValue(HeaderImageProperty);
            }
            set
            {
                SetValue(HeaderImageProperty, value);
            }
        }

        [Category("Common Properties")]
        public Autodesk.SmartMonkey.UserExpanderEnvironment Environment
        {
            get
            {
                return (Autodesk.SmartMonkey.UserExpanderEnvironment)GetValue(EnvironmentProperty);
            }

            set
            {
                SetValue(EnvironmentProperty, value);
            }
        }

        [Category("Common Properties")]
        public HorizontalAlignment HeaderHorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(HeaderHorizontalAlignmentProperty);
            }

            set
            {
                SetValue(HeaderHorizontalAlignmentProperty, value);
            }
        }

        [Localizability(LocalizationCategory.Text)]
        [Category("Common Properties")]
        [DefaultValue("Second Header")]
        public string SecondHeader
        {
            get
            {
                return (string)GetValue(SecondHeaderProperty);
            }

            set
            {
                SetValue(SecondHeaderProperty, value);
            }
        }

        [Localizability(LocalizationCategory.None)]
        [Category("Common Properties")]
        [DefaultValue(Visibility.Visible)]
        public Visibility HeaderImageVisibility
        {
            get
            {
                return (Visibility)GetValue(HeaderImageVisibilityProperty);
            }

            set
            {
                SetValue(HeaderImageVisibilityProperty, value);
            }
        }

        [Localizability(LocalizationCategory.None)]
        [Category("ShowHeaderBorder")]
        [DefaultValue(false)]
        public bool ShowHeaderBorder
        {
            get
            {
                return (bool)GetValue(ShowHeaderBorderProperty);
            }

            set
            {
                SetValue(ShowHeaderBorderProperty, value);
            }
        }

        [Category("Common Properties")]
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
    }
}
