/*
 * Hosts the timeline view. The control exposes a TimelineFilterType dependency property for
 * bindings to set and reads its view model from DataContext. A companion converter maps an integer
 * index to a filter type: 0 to active model, 1 to all project and 2 to my activity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey.ViewModels;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Data;
namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for TimelinePanel.xaml
    /// </summary>
    public partial class TimelinePanel : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so the default is the enum's zero value and changes raise
        /// no callback.
        /// </summary>
        [Category("Common Properties")]
        public static readonly DependencyProperty TimelineFilterTypeProperty =
         DependencyProperty.Register("TimelineFilterType", typeof(TimelineFilterType), typeof(TimelinePanel));

        public TimelinePanel()
        {
            // Loads the XAML-defined content; named elements exist only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Returns null when DataContext is not a TimelineViewModel, so callers must check before
        /// use.
        /// </summary>
        public TimelineViewModel ViewModel
        {
            get { return this.DataContext as TimelineViewModel; }
        }

        public TimelineFilterType TimelineFilterType
        {
            get { return (TimelineFilterType)GetValue(TimelineFilterTypeProperty); }
            set { SetValue(TimelineFilterTypeProperty, value); }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }
    }

    public class TimelineSubIndexToTimelineTypeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Requires a boxed int; null or another numeric type throws on unboxing.
            int decoratorIndex = (int)value;
            if (decoratorIndex == 0)
                return TimelineFilterType.ACTIVE_MODEL_ACTIVITY;
            else if (decoratorIndex == 1)
                return TimelineFilterType.ALL_PROJECT_ACTIVITY;
            else if (decoratorIndex == 2)
                return TimelineFilterType.MY_ACTIVITY;

            // Any index outside 0 to 2, for example 3 or -1, falls back to the active model
            // filter.
            return TimelineFilterType.ACTIVE_MODEL_ACTIVITY;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a two-way binding that writes back throws here.
            throw new NotSupportedException();
        }

        #endregion
    }
}
