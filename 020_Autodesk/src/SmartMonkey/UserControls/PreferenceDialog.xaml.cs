/*
 * Shows and saves two preferences: auto-loading, kept in the registry through RegistryHelper, and
 * topmost, kept in application settings.
 */
using Autodesk.SmartMonkey.Properties;
using Autodesk.SmartMonkey.Utility;
using System.Windows;

namespace Autodesk.SmartMonkey.UserControls
{
    public partial class PreferenceDialog : Window
    {
        public PreferenceDialog()
        {
            InitializeComponent();
        }

        private void OnInitialized(object sender, System.EventArgs e)
        {
            bool isAutoLoading = true;
            object result = RegistryHelper.GetValue("AutoLoading", true);
            // If the stored value does not parse as a boolean, TryParse sets isAutoLoading to
            // false, so the box shows unchecked.
            bool.TryParse(result.ToString(), out isAutoLoading);
            this.autoLoading.IsChecked = isAutoLoading;
            this.topmost.IsChecked = Settings.Default.Topmost;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Settings.Default.Topmost = (bool)this.topmost.IsChecked;
            Settings.Default.Save();
            RegistryHelper.SetValue("AutoLoading", this.autoLoading.IsChecked.Value);
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
