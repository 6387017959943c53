/*
 * Runs a floating panel that shows notifications one at a time, with arrows to step through them.
 * A NotificationViewModel holds the shown index in CurrentPosition; the scroll handlers move and
 * clamp it, and the two converters turn it into enabled flags for the arrows. Clicking a
 * notification's text goes through delegates set by the host: the main window is shown, inform
 * items are passed to GoToTalkDel and removed from the current user's cache, and the panel is
 * hidden once no notifications remain. Dismiss and accept commands forward to UIUtility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.Contract;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;
using Microsoft.Practices.Prism.Commands;
using Autodesk.SmartMonkey.ViewModels;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.UserControls 
{
    /// <summary>
    /// Interaction logic for FloatingNotificationPanel.xaml
    /// </summary>
    public partial class FloatingNotificationPanel : UserControl
    {
        /// <summary>
        /// Built with a reference to this panel and also used as the DataContext; the scroll
        /// handlers read and write its CurrentPosition.
        /// </summary>
        private NotificationViewModel m_notificationViewModel;

        public FloatingNotificationPanel()
        {
            this.m_notificationViewModel = new NotificationViewModel(this);
            this.DataContext = this.m_notificationViewModel;

            InitializeComponent();

            DismissNotificationCommand = new DelegateCommand<object>(UIUtility.DismissNotification);
            AcceptNotificationCommand = new DelegateCommand<ActionItemsDataBindingDecorator>(UIUtility.AcceptNotification);
        }

        /// <summary>
        /// Looked up again on every read from the category cache of whoever is signed in at that
        /// moment, so the result follows the current user.
        /// </summary>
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

        #region EventHandler

        /// <summary>
        /// Expects the sender to be a notification's TextBlock, with the notification itself in
        /// Tag; any other sender is ignored. The main window is shown before the item is handled.
        /// </summary>
        private void OnHandleNotification(object sender, EventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (null == textBlock)
                return;

            if (null != ShowMainWindowDel)
                ShowMainWindowDel();

            NotificationDataBindingDecorator notificationDataBindingDecorator
                = textBlock.Tag as NotificationDataBindingDecorator;
            if (null != notificationDataBindingDecorator)
            {
                HandleNotification(notificationDataBindingDecorator);

                ObservableCollection<NotificationDataBindingDecorator> informItemCollection = MonkeyDataCacheManager.GetNotificationDataCache(UserService.GetCurrentUserId()).InformItems;
                ObservableCollection<NotificationDataBindingDecorator> notificationItemCollection = MonkeyDataCacheManager.GetNotificationDataCache(UserService.GetCurrentUserId()).Notifications;

                // Only inform items are removed, from both the inform list and the full list;
                // other notifications stay in the cache after being clicked.
                if (notificationDataBindingDecorator.IsInformItem())
                {
                    informItemCollection.Remove(notificationDataBindingDecorator);
                    notificationItemCollection.Remove(notificationDataBindingDecorator);
                }

                // Hides only when the full list is empty, e.g. after removing the last inform
                // item; with one other notification left the panel stays open.
                if (notificationItemCollection.Count == 0 && null != HidePanelDel)
                    HidePanelDel();
            }
        }

        private void OnClickHideButton(object sender, EventArgs e)
        {
            if (null == HidePanelDel)
                return;
            HidePanelDel();
        }

        /// <summary>
        /// Only inform items lead anywhere, to GoToTalkDel; other kinds do nothing here.
        /// </summary>
        private void HandleNotification(NotificationDataBindingDecorator notification)
        {
            if (notification.IsInformItem())
            {
                GoToTalkDel(notification);
            }
        }

        private void OnScrollToPrevious(object sender, RoutedEventArgs e)
        {
            if (null == ItemsList || null == ItemsList.Items || 0 == ItemsList.Items.Count)
                return;

            // Clamped at the first item: from position 0 the index stays 0, so the list scrolls to
            // the same item again.
            int preIndex = m_notificationViewModel.CurrentPosition - 1;
            if (preIndex < 0)
                preIndex = 0;

            ItemsList.ScrollIntoView(ItemsList.Items[preIndex]);
            m_notificationViewModel.CurrentPosition = preIndex;
        }

        private void OnScrollToNext(object sender, RoutedEventArgs e)
        {
            if (null == ItemsList || null == ItemsList.Items || 0 == ItemsList.Items.Count)
                return;

            // Clamped at the last item: with 5 items at position 4, the index 5 becomes 4.
            int nextIndex = m_notificationViewModel.CurrentPosition + 1;
            if (nextIndex >= ItemsList.Items.Count)
                nextIndex = ItemsList.Items.Count - 1;

            ItemsList.ScrollIntoView(ItemsList.Items[nextIndex]);
            m_notificationViewModel.CurrentPosition = nextIndex;
        }

        #endregion

        #region Public Delegate

        public delegate void GoToTalkDelegate(NotificationDataBindingDecorator notification);
        public GoToTalkDelegate GoToTalkDel = null;

        public delegate void HidePanelDelegate();
        public HidePanelDelegate HidePanelDel = null;

        public delegate void ShowMainWindowDelegate();
        /// <summary>
        /// Static, so one handler serves every panel instance, while the other two delegates are
        /// set per instance.
        /// </summary>
        public static ShowMainWindowDelegate ShowMainWindowDel = null;

        #endregion
    }

    #region Converters

    /// <summary>
    /// Returns false when the current position is the first item
    /// </summary>
    public class ScrollToPreviousConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The position comes in as any object and is parsed from its string form; e.g. 3 gives
            // true and 0 gives false.
            int index = int.Parse(value.ToString());
            return 0 == index ? false : true; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns false when the current position is the last item
    /// </summary>
    public class ScrollToNextConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the current position and values[1] must be the list's
            // ListCollectionView. With 5 items, position 4 gives false and position 2 gives true.
            int index = int.Parse(values[0].ToString());

            ListCollectionView collection = (ListCollectionView)values[1];
            int count = collection.Count;

            return (index == count - 1) ? false : true; 
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    #endregion
}
