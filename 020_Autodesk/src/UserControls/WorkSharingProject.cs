/*
 * Wraps a WorkSharingDTO as a bindable project entry and passes its identifiers and central file
 * name through as read-only properties. At construction it copies from the current user's
 * notification cache those notifications whose FileId equals the DTO's. Each addition fires
 * NotificationCollectionChanged, which recomputes HasNotifications. LatestSynchronizationTime
 * stores a raw time and returns it formatted through a resource string.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.UserControls
{
    #region WorkSharing Project Entity

    public class WorkSharingProject : INotifyPropertyChanged
    {
        public delegate void DelNotificationCollectionChanged();
        private WorkSharingDTO m_workSharingDTO;
        private string m_latestSynchronizationTime = string.Empty;
        private ObservableCollection<NotificationDataBindingDecorator> m_workSharingNotifications = new ObservableCollection<NotificationDataBindingDecorator>();
        private bool m_hasNotifications = false;

        /// <summary>
        /// Public, so other code can attach handlers or invoke it after changing
        /// WorkSharingNotifications. Without such a call, HasNotifications keeps its old value.
        /// </summary>
        public WorkSharingProject.DelNotificationCollectionChanged NotificationCollectionChanged;

        public WorkSharingProject(WorkSharingDTO dto)
        {
            this.m_workSharingDTO = dto;
            // Subscribed before the loop below, because the loop invokes the delegate and needs
            // this handler already attached.
            NotificationCollectionChanged += new DelNotificationCollectionChanged(OnNotificationCollectionChanged);

            // initialize the notification list.
            NotificationDataCache notificationDataCache = MonkeyDataCacheManager.GetNotificationDataCache(UserService.GetCurrentUserId());
            // With no cache the list stays empty and HasNotifications stays false.
            if (null == notificationDataCache)
                return;

            // The list holds only the matches found now; notifications added to the cache later
            // are not picked up here.
            foreach (NotificationDataBindingDecorator notificationDecorator in notificationDataCache.Notifications)
            {
                if (notificationDecorator.FileId == dto.FileId)
                {
                    this.m_workSharingNotifications.Add(notificationDecorator);
                    NotificationCollectionChanged();
                }
            }
        }

        private void OnNotificationCollectionChanged()
        {
            HasNotifications = WorkSharingNotifications.Count > 0 ? true : false;
        }
        #region property.

        public string Id
        {
            get { return m_workSharingDTO.Id; }
        }

        public string UserId
        {
            get { return m_workSharingDTO.UserId; }
        }

        public string RevitAccount
        {
            get { return m_workSharingDTO.RevitAccount; }
        }

        public string FileId
        {
            get { return m_workSharingDTO.FileId; }
        }

        public string CentralFileName
        {
            get { return m_workSharingDTO.CentralFileName; }
        }

        public string LatestSynchronizationTime
        {
            get
            {
                // Reads back formatted, not as set: after setting "10:30" the getter returns the
                // LatestSyncStartedAt resource text with "10:30" inserted. With nothing set, it
                // inserts an empty string.
                return string.Format(Autodesk.SmartMonkey.Resources.Resources.LatestSyncStartedAt, m_latestSynchronizationTime);
            }

            set
            {
                m_latestSynchronizationTime = value;
                OnPropertyChanged("LatestSynchronizationTime");
            }
        }

        public bool HasNotifications 
        {
            get
            {
                return m_hasNotifications;
            }
            set
            {
                // Raises the change on every set, even when the value is unchanged.
                m_hasNotifications = value;
                OnPropertyChanged("HasNotifications");
            }
        }
        public ObservableCollection<NotificationDataBindingDecorator> WorkSharingNotifications
        {
            get { return m_workSharingNotifications; }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
    #endregion
}
