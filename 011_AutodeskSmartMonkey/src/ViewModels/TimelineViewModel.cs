/*
 * Drives one timeline: a view model per filter that fetches that filter's activities and exposes
 * them through a live-sorted collection view, plus the comparer that orders them. The filter with
 * the fixed id and filters carrying the FM tag are polled by a timer and depend on the active
 * project. For those, project events and a show/hide flag decide whether to fetch or clear. Every
 * pull builds an Activities_Get_Request from the filter kind and the project cache, then hands it
 * to the filter's UpdateActivities. Sign-out stops the timer and empties the activity list.
 */
namespace Autodesk.SmartMonkey.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;

    using Autodesk.SmartMonkey.API;
    using Autodesk.SmartMonkey.Commands;
    using Autodesk.SmartMonkey.Contract.DataContracts;
    using Autodesk.SmartMonkey.DB;
    using Autodesk.SmartMonkey.DBAPI;
    using Autodesk.SmartMonkey.Events;
    using Autodesk.SmartMonkey.Utility;
    using Autodesk.SmartMonkey.Service.Impl;
    using Autodesk.SmartMonkey.Service.Interface;

    using Microsoft.Practices.Prism.Commands;    
    using Microsoft.Practices.Prism.ViewModel;

    using global::SmartMonkey.Common;

    using SmartMonkeyDB.Interface;

    public class TimelineViewModel : NotificationObject
    {
        #region Fields

        private Timer _timer;

        private bool _bInTimer;

        private IProjectService _projectService;
        
        private TimelineFilterDecorator _filter;

        private ListCollectionView _view;

        /// <summary>
        /// ActivitySorter has no fields, so one shared instance serves every timeline view.
        /// </summary>
        private static readonly ActivitySorter s_sorterInView = new ActivitySorter();

        private bool _isLoading;

        /// <summary>
        /// Starts true, so a timeline is shown until a timer tick or project event finds the
        /// active-project conditions unmet.
        /// </summary>
        private bool m_canShowTimelineInPage = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a ViewModel for a timeline filter.
        /// </summary>
        /// <param name="filter">Timeline filter target</param>
        public TimelineViewModel(TimelineFilterDecorator filter)
        {
            this.Filter = filter;

            _projectService = ServiceFactory.CreateProjectService();

            ChatCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand<ActivityObjectDTO>(this.Chat, this.CanChat));

            SignOutEvent.Instance.Subscribe(this.OnSignOut);

            // FM filter: its activities are removed after switching project
            ProjectsCollectionChangedEvent.Instance.Subscribe(OnProjectsCollectionChanged);

            if (this.Filter.TagIds.Contains("52312a385d9c4e28ccf60d61"))
            {                
                // Only FM-tagged filters follow the active project directly; every filter also
                // reacts to the projects collection event above.
                ActiveProjectChangedEvent.Instance.Subscribe(this.OnActiveProjectChanged);
            }

            // The view is created inside DBProxy.Invoke, the same path this class uses for every
            // change to Filter.Activities.Items.
            DBProxyHelper.DBProxy.Invoke(
                () =>
                {
                    _view = new ListCollectionView(this.Filter.Activities.Items);
                    if( _view != null)
                    {
                        _view.CustomSort = s_sorterInView;
                        // Live sorting re-sorts an item when its State, Availability or
                        // ActivityTime changes, so the unread-and-available grouping stays current
                        // without a manual refresh.
                        _view.IsLiveSorting = true;
                        _view.LiveSortingProperties.Add("State");
                        _view.LiveSortingProperties.Add("Availability");
                        _view.LiveSortingProperties.Add("ActivityTime");
                    }
                });            

            // Only the fixed-id filter and FM-tagged filters poll; the interval depends on whether
            // push notifications are enabled.
            if (this.Filter.Id == "A69A0E97-C2D8-4633-9B3C-F736428E9E77" || this.Filter.TagIds.Contains("52312a385d9c4e28ccf60d61"))
            {
                this._timer = new Timer(CommonUtilities.GetPoolingTime(PoolingTimeType.Activity, MessagingBroker.IsPushNotificationEnabled()));
                this._timer.Elapsed += OnTimerElapsed;
                // System.Timers.Timer raises Elapsed repeatedly on thread-pool threads, so
                // OnTimerElapsed runs off the UI thread.
                this._timer.Start();
            }
        }

        #endregion //Constructors
        
        /// <summary>
        /// Get or set filter.
        /// </summary>
        public TimelineFilterDecorator Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                if (value != _filter)
                {
                    _filter = value;
                    this.RaisePropertyChanged(() => this.Filter);
                }
            }
        }

        public ICollectionView Activities
        {
            get
            {                
                return _view;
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
                    // ShowLoadingAnimation is derived from IsLoading, so its change is announced
                    // too.
                    this.RaisePropertyChanged(() => this.ShowLoadingAnimation);
                }
            }
        }

        public bool ShowLoadingAnimation
        {
            get
            {
                // True only while loading and only for filters that are neither the fixed-id one
                // nor FM-tagged, so pulls of the timer-polled timelines never show the animation.
                return this.IsLoading &&
                    this.Filter != null && this.Filter.Id != "A69A0E97-C2D8-4633-9B3C-F736428E9E77" && !this.Filter.TagIds.Contains("52312a385d9c4e28ccf60d61");
            }
        }

        /// <summary>
        /// Determines whether the timeline can be shown in page (mainly for FM filter).
        /// </summary>
        public bool CanShowTimelineInPage
        {
            get { return m_canShowTimelineInPage; }
            set
            {
                if (m_canShowTimelineInPage == value)
                {
                    return;
                }

                m_canShowTimelineInPage = value;
                this.RaisePropertyChanged("CanShowTimelineInPage");
            }
        }

        #region Public Methods
        /// <summary>
        /// Get activities from server.
        /// </summary>        
        public void PullDataFromServer()
        {
            try
            {
                var userId = UserService.GetCurrentUserId();
               
                // Skips when a pull is already running on this view model or no user is signed in;
                // IsLoading serves as the re-entry guard.
                if (!this.IsLoading & !string.IsNullOrEmpty(userId))
                {
                    // The two actions wrap the request in IsLoading true and false; because the
                    // block sits in a using statement, it is disposed even when the code inside
                    // throws.
                    using (new BeforeAndAfterBlock(() => { this.IsLoading = true; },
                                                   () => { this.IsLoading = false; }))
                    {
                        var req = this.GenerateGetActivityRequest(userId, this.Filter);

                        // A null request means the filter's needs (project cache, active project
                        // or model) aren't met, so nothing is fetched and the current activities
                        // stay.
                        if (req != null)
                        {
                            this.Filter.UpdateActivities(userId, req);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, "Failed to get activities.", ex);
            }
        }
        #endregion

        #region Commands

        public ICommand ChatCommand
        {
            get;
            private set;
        }
       
        #endregion

        #region methods for commands
        private void Chat(ActivityObjectDTO subject)
        {
            if (subject == null)
            {
                return;
            }

            // The subject id is resolved against the current user's cached users and projects; an
            // id not found there publishes nothing.
            var target = MonkeyDataCacheManager.GetUserOrProjectById(UserService.GetCurrentUserId(), subject.Id);
            
            if (target != null)
            {
                ChatEvent.Instance.Publish(new ChatEventArgs() { Conversation = ConversationFactory.CreateConversation(target) });
            }
        }
       
        private bool CanChat(ActivityObjectDTO subject)
        {
            // Enabled only for a non-null subject that isn't the signed-in user and that the cache
            // can resolve, the same lookup Chat repeats.
            return subject != null && subject.Id != UserService.GetCurrentUserId() && (MonkeyDataCacheManager.GetUserOrProjectById(UserService.GetCurrentUserId(), subject.Id) != null);
        }

        #endregion

        /// <summary>
        /// Stop timer when sign out.
        /// Clear activities.
        /// </summary>
        /// <param name="arg"></param>
        private void OnSignOut(SignOutEventArgs arg)
        {
            if (this._timer != null)
            {
                this._timer.Stop();
            }

            DBProxyHelper.DBProxy.Invoke(() => this.Filter.Activities.Items.Clear());
        }

        private void OnActiveProjectChanged(ActiveProjectChangedEventArgs args)
        {          
            HandleProjectChangedEvent();
        }

        // FM filter: its activities are removed after switching project
        private void OnProjectsCollectionChanged(ProjectsCollectionChangedEventArgs arg)
        {
            // A null ProjectIds list is ignored; any non-null list, even an empty one,
            // re-evaluates this timeline.
            if (arg.ProjectIds == null)
            {
                return;
            }

            this.HandleProjectChangedEvent();
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed can fire again while a slow pull still runs on another pool thread; this
            // flag drops such overlapping ticks.
            if (_bInTimer)
            {
                return;
            }

            using (new BeforeAndAfterBlock(() => { _bInTimer = true; }, () => { _bInTimer = false; }))
            {
                // With push enabled, a tick fetches only when the broker has flagged new data for
                // this filter's message type, and the flag is cleared first. Without push, every
                // tick fetches.
                if (MessagingBroker.IsPushNotificationEnabled())
                {
                    MessageType msgType = this.GetMessageType(Filter.Id);

                    if (MessagingBroker.IsFlagOn(msgType))
                    {
                        MessagingBroker.TurnOffFlag(msgType);
                    }
                    else
                    {
                        return;
                    }
                }

                // The flag is recomputed on every tick, so the timeline reappears once the
                // active-project conditions hold again.
                this.CanShowTimelineInPage = this.CouldShowTimelineInPage();
                if (this.CanShowTimelineInPage)
                {
                    this.PullDataFromServer();

                    // Clears the cached time-zone data in .NET so later local-time conversions
                    // reflect any system time-zone change.
                    TimeZoneInfo.ClearCachedData();
                }
            }
        }
        
        private MessageType GetMessageType(string filterId)
        {
            // Called only from the timer, which exists just for the fixed-id and FM-tagged
            // filters, so FM filters map to ACTIVITY_ACTIVE_PROJECT.
            return filterId == "A69A0E97-C2D8-4633-9B3C-F736428E9E77" ? MessageType.ACTIVITY_ACTIVE_MODEL : MessageType.ACTIVITY_ACTIVE_PROJECT;
        }

        private void HandleProjectChangedEvent()
        {
            var projectCache = MonkeyDataCacheManager.GetProjectCache(UserService.GetCurrentUserId());

            // Having no cached projects hides the timeline without touching its activities;
            // otherwise the usual check chooses between fetching and clearing.
            if (projectCache == null || 
                projectCache.Items == null ||
                projectCache.Items.Count < 1)
            {
                this.CanShowTimelineInPage = false;
                return;                
            }

            this.CanShowTimelineInPage = this.CouldShowTimelineInPage();
            if (this.CanShowTimelineInPage)
            {
                this.PullDataFromServer();
            }
            else
            {
                // Clearing keeps the previous project's activities out of a timeline that can no
                // longer be shown.
                DBProxyHelper.DBProxy.Invoke(() => this.Filter.Activities.Items.Clear());
            }
        }

        // Determin whether the activity can be shown for FM filter.
        // The activity can't be shown in page when user select FM filter and has no project.
        private bool CouldShowTimelineInPage()
        {
            // True when Filter is the fixed-id filter; together with the next flag, this picks out
            // the filters that depend on the active project.
            var showForOtherFilter = "A69A0E97-C2D8-4633-9B3C-F736428E9E77".Equals(Filter.Id);
            var showForFMFilter = Filter.TagIds.Contains("52312a385d9c4e28ccf60d61");

            // Filters of any other kind are always shown.
            if (!showForOtherFilter && !showForFMFilter)
            {
                return true;
            }

            var projectCache = MonkeyDataCacheManager.GetProjectCache(UserService.GetCurrentUserId());
            // A missing cache, as around sign-out, can't show a project's timeline.
            if (projectCache == null ||
                String.IsNullOrEmpty(projectCache.ActiveA360ProjectId) ||
                projectCache.Items == null )
            {
                return false;
            }

            // An active project object is also required, so an ActiveA360ProjectId with no
            // resolved ActiveProject still hides the timeline.
            return projectCache.ActiveProject != null &&
                   projectCache.Items != null;
        }

        private Activities_Get_Request GenerateGetActivityRequest(string userId, TimelineFilterDecorator filter)
        {
            List<string> participantsIds = new List<string>();
            // Every request asks for the first 100 activities, starting at index 0, limited to the
            // filter's tag ids.
            var req = new Activities_Get_Request
                          {
                              ParticipantIds = participantsIds,
                              TagIds = filter.TagIds,
                              StartIndex = 0,
                              Count = 100
                          };
            
            var cache = MonkeyDataCacheManager.GetProjectCache(userId);
            if (cache == null)
            {
                // Without a project cache no request is built, even for ordinary filters.
                return null;
            }

            var project = cache.ActiveProject;

            if (Filter.Id.Equals("A69A0E97-C2D8-4633-9B3C-F736428E9E77"))
            {
                // Needs both an active project and an active central model id; the model id goes
                // in as ActiveModelId and as the only participant.
                if (project != null & cache.ActiveCentralModelId != null)
                {
                    req.ActiveModelId = cache.ActiveCentralModelId.ToString();
                    req.ParticipantIds.Add(cache.ActiveCentralModelId);
                }
                else
                {
                    return null;
                }
            }
            else if (Filter.TagIds.Contains("52312a385d9c4e28ccf60d61"))
            {
                if (project != null)
                {
                    // Replaces the empty list with the ids of every model in the active project.
                    req.ParticipantIds = project.Models.Select(x => x.ModelId).ToList();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Ordinary filters ask only for the current user's own activities.
                req.ParticipantIds.Add(userId);
            }

            return req;
        }
    }

    /// <summary>
    /// Implemented default comparer for activity. 
    /// </summary>
    public class ActivitySorter : System.Collections.IComparer
    {
        /// <summary>
        /// Compares two boxed objects and determines their relative ordering. 
        /// </summary>
        /// <param name="first">First object</param>
        /// <param name="second">Second obejct</param>
        /// <returns>1, 0 or -1 to determine the order between the two passed-in parameters.</returns>
        public int Compare(object first, object second)
        {
            UDADataBindingDecorator firstActivity = first as UDADataBindingDecorator;
            UDADataBindingDecorator secondActivity = second as UDADataBindingDecorator;

            // Default Unread and Online.
            bool firstDefaultactivity = firstActivity.State == ActivityComplementState.Unread
                                        && firstActivity.Availability == AvailabilityStatus.Available;

            bool secondDefaultactivity = secondActivity.State == ActivityComplementState.Unread
                                         && secondActivity.Availability == AvailabilityStatus.Available;

            int compareResult = 0;

            // Unread-and-available activities form a group that sorts before all others: a mixed
            // pair gets 1 here or -1 below, and the final negation puts the default activity
            // first.
            if (firstDefaultactivity)
            {
                compareResult = secondDefaultactivity ? firstActivity.DTO.CreatedOn.CompareTo(secondActivity.DTO.CreatedOn) : 1;
            }
            else
            {
                compareResult = secondDefaultactivity ? -1 : firstActivity.DTO.CreatedOn.CompareTo(secondActivity.DTO.CreatedOn);
            }

            // Negation turns ascending CreatedOn into newest first within each group; e.g. two
            // read items created at t=5 and t=9 compare as -1, which is negated to 1, so the t=9
            // item comes first.
            return -compareResult;
        }
    }
}
