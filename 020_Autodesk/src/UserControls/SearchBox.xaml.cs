/*
 * Search input built on TextBox, adding two dependency properties for its XAML to bind to: a
 * prompt text defaulting to "Search" and the visibility of a search image defaulting to Visible.
 * The CLR properties only forward to GetValue and SetValue, so styles, bindings and code all see
 * the same values. A left click on the image clears the typed text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.UserControls
{
    [System.Windows.Localizability(System.Windows.LocalizationCategory.Text), System.Windows.Markup.ContentProperty("Text")] public partial class SearchBox : TextBox
    {
        /// <summary>
        /// The defaults come from the registered metadata and apply to each instance until a value
        /// is set locally, by style or by binding.
        /// </summary>
        public static readonly DependencyProperty PromptTextProperty = DependencyProperty.Register("PromptText", typeof(string), typeof(SearchBox), new UIPropertyMetadata("Search"));
        public static readonly DependencyProperty ImageVisibilityProperty = DependencyProperty.Register("ImageVisibility", typeof(Visibility), typeof(SearchBox), new UIPropertyMetadata(Visibility.Visible));

        public SearchBox()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Category("Common Properties"), System.ComponentModel.DefaultValue("Search"), System.Windows.Localizability(System.Windows.LocalizationCategory.Text)]
        public string PromptText
        {
            get
            {
                return (string)GetValue(PromptTextProperty);
            }
            set
            {
                SetValue(PromptTextProperty, value);
            }
        }

        [System.ComponentModel.Category("Common Properties")]
        public Visibility ImageVisibility
        {
            get
            {
                return (Visibility)GetValue(ImageVisibilityProperty);
            }
            set
            {
                SetValue(ImageVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Clicking the image empties the box instead of running a search.
        /// </summary>
        private void OnImgSearchMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Clear();
        }
    }
}
