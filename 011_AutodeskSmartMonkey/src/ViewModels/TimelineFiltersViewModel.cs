/*
 * Keeps the signed-in user's list of timeline filters and the timeline currently shown. Sign-in
 * starts a background refresh of the filter cache and binds ItemsByFilter to that cache's items.
 * Setting a non-empty list selects its first filter as Current, whose view model comes from
 * TimelineViewModelCache, and setting Current starts that timeline's own pull on a worker thread.
 * After the cache refresh, a UI-thread continuation clears IsLoading, makes sure the view model
 * for the fixed-id filter exists, and publishes TimelineFiltersUpdatedEvent. Sign-out drops the
 * list but leaves Current as it was.
 */
namespace Autodesk.SmartMonkey.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    using Autodesk.SmartMonkey.DB;
    using Autodesk.SmartMonkey.DBAPI;
    using Autodesk.SmartMonkey.Events;
    using Autodesk.SmartMonkey.Utility;

    using Microsoft.Practices.Prism.ViewModel;

    public class TimelineFiltersViewModel : NotificationObject
    {
        #region Fields
        private ObservableCollection<TimelineFilterDecorator> _itemsByFilter;
        private TimelineViewModel _current;
        private bool _isLoading;
        #endregion

        #region Constructors
        public TimelineFiltersViewModel()
        {
            SignInEvent.Instance.Subscribe(OnSignIn);

            SignOutEvent.Instance.Subscribe(OnSignOut);
        }

        #endregion //Constructors

        #region properties

        /// <summary>
        /// Get or set items by filter.
        /// Notify shell to refresh filters when filters changed.
        /// </summary>
        public ObservableCollection<TimelineFilterDecorator> ItemsByFilter
        {
            get { return _itemsByFilter; }
            set
            {
                if (value != _itemsByFilter)
                {
                    _itemsByFilter = value;
                    this.RaisePropertyChanged(() => this.ItemsByFilter);
                    // Current changes only for a non-empty list, so a null or empty list leaves
                    // the previous timeline selected.
                    if (this.ItemsByFilter != null && this.ItemsByFilter.Count > 0)
                    {
                        this.Current = TimelineViewModelCache.GetViewModel(this.ItemsByFilter[0]);
                    }
                }
            }
        }

        public TimelineViewModel Current
        {
            get
            {
                return _current;
            }
            set
            {
                if (value != _current)
                {
                    _current = value;
                    this.RaisePropertyChanged(() => this.Current);
                    // Call PullDataFromServer when current is set,
                    // because this value hasn't been set when filters are loaded;
                    // Need to sorting activity accordingly. 
                    Task.Factory.StartNew(() => this.Current.PullDataFromServer()).
                        ContinueWith(
                            t => 
                            {
                                // Runs only when the pull faulted; the first inner exception of
                                // the aggregate is logged as a warning, which also observes the
                                // task's exception.
                                Exception innerException = t.Exception.InnerException;
                                LogUtilities.LogWarn(this, innerException.ToString(), innerException);
                            }, 
                            TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    this.RaisePropertyChanged(() => this.IsLoading);
                }
            }
        }

        #endregion //properties

        #region methods
        /// <summary>
        /// Get all timeline filters from server.
        /// Update local timeline filters cache.
        /// Publish TimelineFiltersUpdatedEvent.
        /// </summary>
        public void PullDataFromServer()
        {
            try
            {
                this.IsLoading = true;
                // The cache update runs on a worker thread; PreferFairness only hints that tasks
                // should run roughly in the order they were queued.
                Task UpdateTimelineFiltersTask =
                    Task.Factory.StartNew(
                        () =>
                        {
                            MonkeyDataCacheManager.UpdateTimelineFilters(UserService.GetCurrentUserId());
                        },
                        TaskCreationOptions.PreferFairness);
                // No continuation option is given, so this runs on the UI scheduler after the
                // update ends, whether it succeeded or faulted.
                UpdateTimelineFiltersTask.ContinueWith(
                    t =>
                    {
                        this.IsLoading = false;
                        var other = MonkeyDataCacheManager.GetTimelineFilterDataCache(UserService.GetCurrentUserId()).Items.FirstOrDefault(x => x.Id == "A69A0E97-C2D8-4633-9B3C-F736428E9E77");
                        if (other != null)
                        {
                            // Only the side effect matters here: creating the cached view model
                            // for the fixed-id filter starts its polling timer.
                            TimelineViewModelCache.GetViewModel(other);
                        }
                        TimelineFiltersUpdatedEvent.Instance.Publish(new TimelineFiltersUpdatedEventArgs() { UserId = UserService.GetCurrentUserId() });                        
                    },
                    WPFUtility.UITaskScheduler);
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while scheduling the tasks land here; failures inside the
                // worker task never reach this catch.
                LogUtilities.LogWarn(this, ex.ToString(), ex);
                this.IsLoading = false;
            }
        }
        #endregion

        void OnSignIn(SignInEventArgs arg)
        {
            // PullDataFromServer returns before the refresh finishes, so the next line reads the
            // cache's Items immediately rather than after the update.
            this.PullDataFromServer();
            this.ItemsByFilter = MonkeyDataCacheManager.GetTimelineFilterDataCache(arg.UserId).Items;
        }

        void OnSignOut(SignOutEventArgs arg)
        {
            this.ItemsByFilter = null;
        }
    }

}
