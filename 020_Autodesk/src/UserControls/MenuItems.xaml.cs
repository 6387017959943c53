/*
 * Declares a menu item with four dependency properties that its markup can bind to: header text, a
 * string for the checked binding path, and the visibility of separators above and below. Each has
 * a default, so an item with none of them set shows no separators and empty text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.UserControls 
{
    /// <summary>
    /// Interaction logic for MenuItems.xaml
    /// </summary>
    public partial class MenuItems : MenuItem
    {
        /// <summary>
        /// When unset, it reads as an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TopHeaderProperty =
            DependencyProperty.Register("TopHeader", typeof(string), typeof(MenuItems),
            new PropertyMetadata(""));

        public string TopHeader
        {
            get { return (string)GetValue(TopHeaderProperty); }
            set { SetValue(TopHeaderProperty, value); }
        }

        /// <summary>
        /// Stored only as plain text; nothing in this class turns it into a binding itself.
        /// </summary>
        public static readonly DependencyProperty IsCheckedBindingPathProperty =
            DependencyProperty.Register("IsCheckedBindingPath", typeof(string), typeof(MenuItems),
            new PropertyMetadata(""));

        public string IsCheckedBindingPath
        {
            get { return (string)GetValue(IsCheckedBindingPathProperty); }
            set { SetValue(IsCheckedBindingPathProperty, value); }
        }

        /// <summary>
        /// Both separators default to Collapsed, which takes no layout space until a caller sets
        /// them to Visible.
        /// </summary>
        public static readonly DependencyProperty TopSeparatorVisibilityProperty =
        DependencyProperty.Register("TopSeparatorVisibility", typeof(Visibility), typeof(MenuItems),
        new PropertyMetadata(Visibility.Collapsed));

        public Visibility TopSeparatorVisibility
        {
            get { return (Visibility)GetValue(TopSeparatorVisibilityProperty); }
            set { SetValue(TopSeparatorVisibilityProperty, value); }
        }

        public static readonly DependencyProperty BottomSeparatorVisibilityProperty =
            DependencyProperty.Register("BottomSeparatorVisibility", typeof(Visibility), typeof(MenuItems),
            new PropertyMetadata(Visibility.Collapsed));

        public Visibility BottomSeparatorVisibility
        {
            get { return (Visibility)GetValue(BottomSeparatorVisibilityProperty); }
            set { SetValue(BottomSeparatorVisibilityProperty, value); }
        }

        public MenuItems()
        {
            InitializeComponent();
        }
    }
}
