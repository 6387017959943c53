/*
 * Hosts a list of notifications and exposes the list, the current user's categories and the
 * dismiss and accept commands as bindable properties of the control itself. The control is its own
 * DataContext and raises PropertyChanged when Notifications is replaced. The host assigns the
 * list, and a sign-out event sets it back to null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Contract;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;
using Microsoft.Practices.Prism.Commands;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Events;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Autodesk.UserControls 
{
    /// <summary>
    /// Interaction logic for NotificationPanel.xaml
    /// </summary>
    public partial class NotificationPanel : UserControl, INotifyPropertyChanged
    {
        private ObservableCollection<NotificationDataBindingDecorator> m_notifications;

        public NotificationPanel()
        {
            this.DataContext = this;

            InitializeComponent();

            DismissNotificationCommand = new DelegateCommand<object>(UIUtility.DismissNotification);
            AcceptNotificationCommand = new DelegateCommand<ActionItemsDataBindingDecorator>(UIUtility.AcceptNotification);
            SignOutEvent signOutEvent = EventBase<SignOutEvent, SignOutEventArgs>.Instance;
            // Each panel subscribes for itself and clears its own list on sign-out. Setting null
            // goes through the setter, so the bindings are refreshed.
            signOutEvent.Subscribe((SignOutEventArgs param) =>
                {
                    Notifications = null;
                });
        }

        public ObservableCollection<NotificationDataBindingDecorator> Notifications
        {
            get { return m_notifications; }
            set
            {
                // A change is raised only when a different collection object is assigned.
                // Additions and removals inside the same collection reach the view through the
                // ObservableCollection's own notifications.
                if (m_notifications != value)
                {
                    m_notifications = value;
                    OnPropertyChanged("Notifications");
                }
            }
        }
        
        public ObservableCollection<CategoryDecorator> AvailableCategories
        {
            get
            {
                CategoryDataCache categoryDataCache = MonkeyDataCacheManager.GetCategoryDataCache(UserService.GetCurrentUserId());
                return categoryDataCache.Items;
            }
        }

        public DelegateCommand<object> DismissNotificationCommand { get; private set; }
        public DelegateCommand<ActionItemsDataBindingDecorator> AcceptNotificationCommand { get; private set; }

        #region Public Delegate

        public delegate void LinkedFileUpdateHandler(string elementId, string fileGuid, bool isAccept);
        
        /// <summary>
        /// Static, so a single handler is shared by every panel. It takes an element id, a file
        /// guid and an accept flag.
        /// </summary>
        static public LinkedFileUpdateHandler linkedFileUpdateDel = null;
        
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
}
