/*
 * Maps a timeline filter to its single timeline view model for bindings, creating the view model
 * on the first request and reusing it afterwards. The converter returns Binding.DoNothing for any
 * other value, which leaves the binding target unchanged, and ConvertBack behaves the same way.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.ViewModels
{
    public class TimelineViewModelLocator : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TimelineFilterDecorator)
            {
                return TimelineViewModelCache.GetViewModel(value as TimelineFilterDecorator);
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TimelineFilterDecorator)
            {
                return TimelineViewModelCache.GetViewModel(value as TimelineFilterDecorator);
            }

            return Binding.DoNothing;
        }        
    }

    public class TimelineViewModelCache
    {
        /// <summary>
        /// Keyed by filter under the dictionary's default equality; entries are never removed here,
        /// so each view model stays reachable for the life of the process.
        /// </summary>
        private static Dictionary<TimelineFilterDecorator, TimelineViewModel> _viewModelCache = new Dictionary<TimelineFilterDecorator, TimelineViewModel>();
        
        public static TimelineViewModel GetViewModel(TimelineFilterDecorator filter)
        {
            // A null filter makes ContainsKey throw ArgumentNullException.
            if (!_viewModelCache.ContainsKey(filter))
            {
                _viewModelCache.Add(filter, new TimelineViewModel(filter));
            }
            
            return _viewModelCache[filter];
        }
    }
}
