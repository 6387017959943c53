/*
 * A panel that creates its own TimelineFiltersViewModel, uses it as DataContext and exposes it
 * read-only. When the panel becomes visible with no tab selected, it selects the first tab.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey.ViewModels;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for TimelineFiltersPanel.xaml
    /// </summary>
    public partial class TimelineFiltersPanel : UserControl
    {
        private TimelineFiltersViewModel _viewModel;
        public TimelineFiltersViewModel ViewModel { get { return _viewModel;} }

        public TimelineFiltersPanel()
        {
            InitializeComponent();

            // The panel creates and owns this view model; callers reach it through ViewModel.
            _viewModel = new TimelineFiltersViewModel();
            this.DataContext = _viewModel;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only on becoming visible, and only when nothing is selected and at least one tab
            // exists.
            if ((bool)e.NewValue && timeLineTabControl.SelectedIndex == -1 && timeLineTabControl.Items.Count > 0)
            {
                timeLineTabControl.SelectedIndex = 0;
            }
        }
    }
}
