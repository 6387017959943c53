/*
 * Shows the current user's cached notifications through a ListCollectionView whose filter hides
 * model-update notifications for projects missing from the user's project cache. Notifications and
 * CurrentPosition raise change notifications so the view can bind to them.
 */
using Autodesk.SmartMonkey.DBAPI;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Autodesk.SmartMonkey.DB;

namespace Autodesk.SmartMonkey.ViewModels
{
    public class NotificationViewModel : NotificationObject
    {
        private ListCollectionView m_notifications;
        private DependencyObject m_parent;
        private int m_currentPosition;

        public NotificationViewModel(System.Windows.DependencyObject parent)
        {
            m_parent = parent;
            var dataCache = Autodesk.SmartMonkey.DB.MonkeyDataCacheManager.GetNotificationDataCache(UserService.GetCurrentUserId());
            // Throws if no notification cache exists for the current user, since dataCache is used
            // without a check. A cache without a notification list shows an empty one.
            this.Notifications = new ListCollectionView(dataCache.Notifications ?? new ObservableCollection<NotificationDataBindingDecorator>());
        }

        public ListCollectionView Notifications
        {
            get { return m_notifications; }
            // Null assignments are ignored. Every view that is accepted gets NotificationsFilter
            // attached before the change is announced, so no unfiltered view is ever exposed.
            set { if (value!= null) 
                {
                m_notifications = value;
                  m_notifications.Filter = NotificationsFilter;
                RaisePropertyChanged(() => Notifications);
                }}
        }

        public int CurrentPosition
        {
            get
            {
                return m_currentPosition;
            }

            set
            {
                m_currentPosition = value;
                RaisePropertyChanged(() => CurrentPosition);
            }
        }

        /// <summary>
        /// Items that are not NotificationDataBindingDecorator are hidden. A ModelUpdate
        /// notification is shown only when the project cache exists and holds a project with the
        /// same ProjectId; for example, an update for a project the user has left is hidden. Every
        /// other notification type is shown.
        /// </summary>
        bool NotificationsFilter(object item)
        {
            NotificationDataBindingDecorator nMessage = item as NotificationDataBindingDecorator;
            if (nMessage == null)
                return false;

            if (nMessage.Type == global::SmartMonkey.Common.NotificationType.ModelUpdate)
            {
                var projectCache = MonkeyDataCacheManager.GetProjectCache(UserService.GetCurrentUserId());

                if (projectCache == null )
                    return false;

                var project = projectCache.Items.FirstOrDefault(v => v.ProjectId == nMessage.ProjectId);

                if (project == null)
                    return false;
            }
         
            return true;
        }
    }
}
