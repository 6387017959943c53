using System.Collections.ObjectModel;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Utility;
using System.Windows.Threading;

using Autodesk.SmartMonkey.Events;
//Disable the warning which suggests add "new" decorator for inherited members.
#pragma warning disable 108

namespace Autodesk.SmartMonkey.DB
{
    public class NotificationDataCache
    {
        ObservableCollection<NotificationDataBindingDecorator> m_actionItems = null;
        ObservableCollection<NotificationDataBindingDecorator> m_informItems = null;
        ObservableCollection<NotificationDataBindingDecorator> m_workSharingItems = null;
        ObservableCollection<NotificationDataBindingDecorator> m_notifications; 
        public NotificationDataCache()
        {
            m_actionItems = new ObservableCollection<NotificationDataBindingDecorator>();
            m_informItems = new ObservableCollection<NotificationDataBindingDecorator>();
            m_workSharingItems = new ObservableCollection<NotificationDataBindingDecorator>();
            m_notifications = new ObservableCollection<NotificationDataBindingDecorator>();
        }

        public ObservableCollection<NotificationDataBindingDecorator> ActionItems
        {
            get
            {
                return this.m_actionItems;
            }
            set
            {
                this.m_actionItems = value;
            }
        }

        public ObservableCollection<NotificationDataBindingDecorator> InformItems
        {
            get
            {
                return this.m_informItems;
            }
            set
            {
                this.m_informItems = value;
            }
        }

        public ObservableCollection<NotificationDataBindingDecorator> Notifications
        {
            get
            {
                return this.m_notifications;
            }
            set
            {
                this.m_notifications = value;
            }
        }

        public ObservableCollection<NotificationDataBindingDecorator> WorkSharingItems
        {
            get
            {
                return this.m_workSharingItems;
            }
            set
            {
                this.m_workSharingItems = value;
            }
        }
    }
}
