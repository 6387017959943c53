using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.Service.Impl
{
    public static class NotificationService
    {
        /// <summary>
        /// Splits the server's notifications into the lists the panel shows: each one that has a decorator
        /// (018's factory) goes to the list of its kind and to the list of all.
        /// </summary>
        public static void ExtractNotifications(IList<NotificationData> notifications,
            ObservableCollection<NotificationDataBindingDecorator> informItems,
            ObservableCollection<NotificationDataBindingDecorator> actionItems,
            ObservableCollection<NotificationDataBindingDecorator> workSharingItems,
            ObservableCollection<NotificationDataBindingDecorator> allNotifications)
        {
            if (notifications == null)
            {
                return;
            }

            foreach (NotificationData data in notifications)
            {
                NotificationDataBindingDecorator notification = NotificationDataBindingDecorator.CreateNotificationDecorator(data);
                if (notification == null)
                {
                    continue;
                }
                if (notification.IsInformItem())
                {
                    informItems.Add(notification);
                }
                if (notification.IsActionItem())
                {
                    actionItems.Add(notification);
                }
                if (notification.IsWorkSharingItem())
                {
                    workSharingItems.Add(notification);
                }
                allNotifications.Add(notification);
            }
        }
    }
}
