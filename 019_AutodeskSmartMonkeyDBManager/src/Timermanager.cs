/*
 * Keeps a signed-in client in sync with the server by polling on five System.Threading.Timer
 * loops: project refresh, user-profile refresh, notification fetching, heartbeat with
 * client-version check, and server health checks. One shared instance is created statically and
 * reached through GetInstance. StartTimers creates the timers with staggered first due times, and
 * StopTimers disposes them, optionally leaving the health check running. Each callback returns at
 * once if its own busy flag shows an earlier tick is still running. Fetched notifications are
 * compared with the per-user cache, and only the changed groups are stored and handed to the
 * public delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Service.Impl;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.DBManager
{
    /// <summary>
    /// Singleton holding the timers, their per-callback busy flags and the service-outage state
    /// shared between health-check ticks.
    /// </summary>
    public class TimerManager
    {
        /// <summary>
        /// Callback signatures for consumers. Timer callbacks run on thread-pool threads, so
        /// handlers are invoked there and not on a UI thread.
        /// </summary>
        public delegate void HandleNotifications(ObservableCollection<NotificationDataBindingDecorator> newWindowNotifications);

        public delegate void HandleActionItems(ObservableCollection<NotificationDataBindingDecorator> newTabNotifications);

        public delegate void HandleWorkSharingItems(ObservableCollection<NotificationDataBindingDecorator> newWorkSharingNotifications);

        public delegate void ShowPopupNotifications();

        /// <summary>
        /// Plain public delegate fields rather than events, so assigning one replaces any earlier
        /// handler. Null means no consumer, and every call site checks for null first.
        /// </summary>
        public HandleNotifications HandleInformItemsDel; // event handler for inform items
        public HandleActionItems HandleActionItemsDel;
        public HandleWorkSharingItems HandleWorkSharingItemsDel;
        public ShowPopupNotifications ShowPopupNotificationsDel;

        private Timer m_refreshUserInfoTimer;
        private Timer m_notificationTimer;
        private Timer m_heartBeattimer;
        private Timer m_importProjectsTimer;
        private Timer m_checkServerHealth;
        /// <summary>
        /// Each flag is set while its callback body runs. A tick that arrives while the previous
        /// run is unfinished sees the flag and returns, so the same work never runs twice at once.
        /// </summary>
        private bool m_bFetchingUserProfiles;
        private bool m_bInHeartBeating;
        private bool m_bInProcessingNotifications;
        private bool m_bImportingProjects;
        private bool m_bCheckingServerHealth;
        /// <summary>
        /// True after a health check failed all its attempts. It lets a later successful check
        /// publish a single recovery event.
        /// </summary>
        private bool m_SMKServiceOutage;
        /// <summary>
        /// Created eagerly, and the private constructor prevents other instances, so every caller
        /// shares these timers and flags.
        /// </summary>
        private static TimerManager s_timerManager = new TimerManager();
       
        private TimerManager()
        {
        }

        // callback function for m_refreshUserInfoTimer
        private void OnRefreshUserInfoTimerElapsed(Object stateInfo)
        {
            if (m_bFetchingUserProfiles)
            {
                return;
            }

            // BeforeAndAfterBlock is given the set and clear actions for the flag, wrapped around
            // the body.
            using(new BeforeAndAfterBlock(() => m_bFetchingUserProfiles = true,
                                          () => m_bFetchingUserProfiles = false))
            {
                // check login
                string strUserID = UserService.GetCurrentUserId();
                // Profiles are refreshed only when a current user id exists, i.e. someone is
                // logged in.
                if (!string.IsNullOrEmpty(strUserID))
                {
                    // refresh user profiles
                    IUserService userService = ServiceFactory.CreateUserService();
                    userService.RefreshUserProfiles();
                }

                // Runs whether or not a user is logged in, but only when a panel has assigned its
                // update delegate.
                if (UserService.GetInstance().UpdateUserProfileToPanelDel != null)
                {
                    UserService.GetInstance().UpdateUserProfile();
                }
            }
        }

        // callback function for m_importProjectsTimer
        private void OnImportProjects(Object stateInfo)
        {
            if (!m_bImportingProjects)
            {
                using(new BeforeAndAfterBlock(() => m_bImportingProjects = true,
                                              () => m_bImportingProjects = false))
                {
                    // Any exception from the refresh is logged as a warning and does not leave the
                    // timer callback.
                    try
                    {
                        // check login
                        string strUserID = UserService.GetCurrentUserId();
                        if (!string.IsNullOrEmpty(strUserID))
                        {
                            // refresh projects
                            IProjectService projectService = ServiceFactory.CreateProjectService();
                            projectService.RefreshProjects();
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtilities.LogWarn(typeof (TimerManager), e.ToString(), e);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the tick if a check is already running or no credential is set. The server is
        /// tried up to three times, and the first success ends the tick. For example, fail, fail,
        /// success publishes nothing unless an outage was recorded, in which case one availability
        /// event is published and the outage is cleared. Three failures publish an unavailable
        /// event and record the outage, and every later failing tick publishes again.
        /// </summary>
        private void OnCheckServerHealthTimeElapsed(Object stateInfo)
        {
            if (m_bCheckingServerHealth || UserService.GetInstance().UserCredential == null)
            {
                return;
            }

            // This instance is used only on the all-attempts-failed path. The recovery path builds
            // its own.
            NetworkBrokenEventArgs brokenEventArgs = new NetworkBrokenEventArgs();
            using(new BeforeAndAfterBlock(() => m_bCheckingServerHealth = true,
                                          () => m_bCheckingServerHealth = false))
            {
                for (int i = 0; i < 3; i++)
                {
                    if (RestfulAPI.CheckServerHealth())
                    {
                        if (m_SMKServiceOutage)
                        {
                            brokenEventArgs = new NetworkBrokenEventArgs();
                            brokenEventArgs.Sender = this;
                            brokenEventArgs.isSMKServiceAvailable = true;
                            NetworkBrokenEvent.Instance.Publish(brokenEventArgs);
                            m_SMKServiceOutage = false;
                        }

                        return;
                    }
                }

                brokenEventArgs.Sender = this;
                brokenEventArgs.isNetWorkAvailable = false;
                brokenEventArgs.isSMKServiceAvailable = false;
                m_SMKServiceOutage = true;
                NetworkBrokenEvent.Instance.Publish(brokenEventArgs);
            }
        }

        /// <summary>
        /// Stops every timer, including the health check, because the parameter defaults to false.
        /// </summary>
        ~TimerManager()
        {
            StopTimers();
        }

        private void OnNotificationTimerElapsed(Object stateInfo)
        {
            if (m_bInProcessingNotifications)
            {
                return;
            }

            using(new BeforeAndAfterBlock(() => m_bInProcessingNotifications = true,
                                          () => m_bInProcessingNotifications = false))
            {
                // With push notifications enabled, the NOTIFICATION flag acts as a signal to
                // fetch. The tick fetches only when the flag is on and turns it off, so later
                // ticks skip until it is turned on again. StartTimers turns it on, so the first
                // tick after starting fetches.
                if (MessagingBroker.IsPushNotificationEnabled())
                {
                    if (MessagingBroker.IsFlagOn(MessageType.NOTIFICATION))
                    {
                        MessagingBroker.TurnOffFlag(MessageType.NOTIFICATION);
                    }
                    else
                    {
                        // The first time enter this function, the notification flag is false.
                        // we need to wait at least one turn. The push notification will turn on this flag.
                        return;
                    }
                }

                var needShowPopup = false;
                // The server list is split into inform, action and work-sharing groups plus the
                // complete set used for the window.
                IList<NotificationData> notifications = RestfulAPI.GetNotifications();
                ObservableCollection<NotificationDataBindingDecorator> allWindowNotifications =
                    new ObservableCollection<NotificationDataBindingDecorator>();
                ObservableCollection<NotificationDataBindingDecorator> actionItems =
                    new ObservableCollection<NotificationDataBindingDecorator>();
                ObservableCollection<NotificationDataBindingDecorator> informItems =
                    new ObservableCollection<NotificationDataBindingDecorator>();
                ObservableCollection<NotificationDataBindingDecorator> workSharingItems = new ObservableCollection<NotificationDataBindingDecorator>();
                
                // verify if the notifications retrieved are new or need to be added to the notification collections

                NotificationService.ExtractNotifications(notifications, informItems, actionItems, workSharingItems, allWindowNotifications);

                string userID = UserService.GetCurrentUserId();
                // The cache is keyed by user id, so each user's comparisons use only that user's
                // last stored notifications.
                NotificationDataCache notificationDataCache = MonkeyDataCacheManager.GetNotificationDataCache(userID);
                // Each group is compared with its cached copy on its own. Only a changed group is
                // written back, and only that group's delegate is called.
                if (DB.Utility.NeedUpdateCachedNotifications(notificationDataCache.Notifications,
                                                 allWindowNotifications))
                {
                    MonkeyDataCacheManager.UpdateNotifications(userID, allWindowNotifications,
                                                       NotificationDataBindingType.Notifications);
                }

                if (DB.Utility.NeedUpdateCachedNotifications(notificationDataCache.InformItems,
                                                 informItems))
                {
                    MonkeyDataCacheManager.UpdateNotifications(userID, informItems,
                                                       NotificationDataBindingType.InformItems);

                    if (HandleInformItemsDel != null)
                    {
                        HandleInformItemsDel(informItems); // this will trigger Notification Pop-up Window to load the message of the new item
                    }
                    // Inform and action changes share one popup request, so the popup is shown
                    // once even when both changed.
                    needShowPopup = true;
                }

                if (DB.Utility.NeedUpdateCachedNotifications(notificationDataCache.ActionItems,
                                                 actionItems))
                {
                    MonkeyDataCacheManager.UpdateNotifications(userID, actionItems,
                                                       NotificationDataBindingType.ActionItems);
                    if (HandleActionItemsDel != null)
                    {
                        HandleActionItemsDel(actionItems); // this will trigger New Tab to load the message of the new item
                    }
                    needShowPopup = true;
                }

                // The popup fires after both inform and action checks. Work-sharing changes below
                // never request it.
                if (needShowPopup)
                {
                    if (ShowPopupNotificationsDel != null)
                    {
                        ShowPopupNotificationsDel();
                    }
                }

                // Work-sharing changes update the cache and notify their handler without raising
                // the popup.
                if (DB.Utility.NeedUpdateCachedNotifications(notificationDataCache.WorkSharingItems,
                                                 workSharingItems))
                {
                    MonkeyDataCacheManager.UpdateNotifications(userID, workSharingItems,
                                                       NotificationDataBindingType.WorkSharingItems);
                    if (HandleWorkSharingItemsDel != null)
                    {
                        HandleWorkSharingItemsDel(workSharingItems);
                    }
                }
            }
        }

        public static TimerManager GetInstance()
        {
            return s_timerManager;
        }

        public void StartTimers()
        {
            // First due times of 199, 499, 799, 1099 and 1399 ms stagger the first ticks so they
            // do not all start together. Periods come from GetPoolingTime.
            m_importProjectsTimer = new Timer(OnImportProjects, this,
                                              199,
                                              CommonUtilities.GetPoolingTime(PoolingTimeType.Three));

            m_refreshUserInfoTimer = new Timer(OnRefreshUserInfoTimerElapsed, this,
                                               499,
                                               CommonUtilities.GetPoolingTime(PoolingTimeType.One));

            // Turns the flag on so the first notification tick fetches instead of waiting for a
            // push.
            if (MessagingBroker.IsPushNotificationEnabled())
            {
                MessagingBroker.TurnOnFlag(MessageType.NOTIFICATION);
            }

            // The polling period also depends on whether push notifications are enabled.
            m_notificationTimer = new Timer(OnNotificationTimerElapsed, this,
                                            799,
                                            CommonUtilities.GetPoolingTime(PoolingTimeType.One, MessagingBroker.IsPushNotificationEnabled()));


            m_heartBeattimer = new Timer(OnHeartBeattimerElapsed, this,
                                         1099,
                                         CommonUtilities.GetPoolingTime(PoolingTimeType.Two));

            // The health-check timer may still exist after StopTimers(true), so it is disposed
            // before being replaced.
            if (m_checkServerHealth != null)
            {
                m_checkServerHealth.Dispose();
            }

            m_checkServerHealth = new Timer(OnCheckServerHealthTimeElapsed, this,
                                            1399,
                                            CommonUtilities.GetPoolingTime(PoolingTimeType.Two));
        }

        /// <summary>
        /// Each timer is disposed and set to null, so repeated calls are harmless. Passing true
        /// leaves the health check running, so outages and recovery are still published while all
        /// other polling stops.
        /// </summary>
        public void StopTimers(bool isKeepHealthCheckTimer = false)
        {
            if (m_notificationTimer != null)
            {
                m_notificationTimer.Dispose();
                m_notificationTimer = null;
            }

            if (m_heartBeattimer != null)
            {
                m_heartBeattimer.Dispose();
                m_heartBeattimer = null;
            }

            if (m_refreshUserInfoTimer != null)
            {
                m_refreshUserInfoTimer.Dispose();
                m_refreshUserInfoTimer = null;
            }

            if (m_importProjectsTimer != null)
            {
                m_importProjectsTimer.Dispose();
                m_importProjectsTimer = null;
            }

            if (!isKeepHealthCheckTimer && m_checkServerHealth != null)
            {
                m_checkServerHealth.Dispose();
                m_checkServerHealth = null;
            }
        }

        /// <summary>
        /// Sends a heartbeat, then asks the sign-in manager to check the client version, guarded
        /// like the other callbacks.
        /// </summary>
        private void OnHeartBeattimerElapsed(object stateInfo)
        {
            if (m_bInHeartBeating)
            {
                return;
            }

            using (new BeforeAndAfterBlock(() => m_bInHeartBeating = true,
                                          () => m_bInHeartBeating = false))
            {
                RestfulAPI.SendHeartBeat();
                ServiceFactory.CreateSignInManager().CheckClientVersion();
            }
        }
    }
}
