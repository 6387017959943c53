using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SmartMonkey.Common;
using Autodesk.UserControls;
using Autodesk.SmartMonkey.Notification;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.ViewModels;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Service.Impl;

using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DBManager;

using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Contract.DataContracts;

namespace Autodesk.SmartMonkey
{
    /// <summary>
    /// Interaction logic for SmartMonkey.xaml
    /// </summary>
    public partial class SmartMonkey : UserControl, INotifyPropertyChanged
    {

        public UnreadMessageCache UnreadMessages
        {
            get
            {
                // The cache is looked up for the current user on every read, so after a user
                // change bindings pick up that user's cache once UnreadMessages is raised.
                return MonkeyDataCacheManager.GetUnreadMessageCache(UserService.GetCurrentUserId());
            }
        }

        private PropertyChangedEventHandler _propertyChangedEventHandler;
        private ISignInManager _signInManager = ServiceFactory.CreateSignInManager();

        // Using a DependencyProperty as the backing store for SearchText.
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(SmartMonkey), new FrameworkPropertyMetadata(""));


        public SmartMonkey()
        {
            Autodesk.SmartMonkey.Utility.CommonUtilities.dynamicLoadLibraries();

            // XAML bindings resolve against this control's own properties such as UnreadMessages
            // and SearchText.
            this.DataContext = this;

            InitializeComponent();

            // Initialize the UI DB Proxy
            SmartMonkeyDB.Interface.DBProxyHelper.DBProxy = new SmartMonkeyDB.Utilities.UIDBProxy(this.Dispatcher);
            // This must run on the UI thread so the scheduler posts its tasks back to that thread.
            // The constructor is that thread.
            WPFUtility.UITaskScheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
            WPFUtility.MainWindow = this;

            ChatEvent.Instance.Subscribe(OnChatEvent);

            // Raising UnreadMessages makes bindings call the getter again and read the updated
            // counts.
            MonkeyDataCacheManager.OnUnreadMessageUpdate +=
                () =>
                {
                    OnPropertyChanged("UnreadMessages");
                };

            // GoToTalk per UI notification from SMKNotification
            SMKNotifier notifierInstance = SMKNotifier.GetInstance();
            notifierInstance.GoToTalkDel += GoToTalkPerNotification;

            SignInEvent.Instance.Subscribe(this.OnSignIn);
            SignOutEvent.Instance.Subscribe(this.OnSignOut);
            PreSignOutEvent.Instance.Subscribe(this.OnPreSignOut);
            _signInManager.PropertyChanged += OnSignInStateChanged;

            // add UI delegate init here...
            TimerManager timerManager = TimerManager.GetInstance();
            timerManager.HandleInformItemsDel += HandleInformItems;
            TimerManager timerManager1 = TimerManager.GetInstance();
            timerManager1.HandleActionItemsDel += HandleActionItems;
            TimerManager timerManager2 = TimerManager.GetInstance();
            timerManager2.ShowPopupNotificationsDel += ShowPopupNotification;
            timerManager2.HandleWorkSharingItemsDel += (items) => OnWorkSharingNotificationsUpdated(items.Count > 0);
            FloatingNotificationPanel.ShowMainWindowDel += OnShowMainWindow;
            AddonEventManager.ApplicationClosing += OnApplicationClosing;

            ActivePanelChangedEvent.Instance.Subscribe(OnActivePanelChanged);

            // register MyHeaderPanelView event
            AddHandler(MyHeaderPanel.ReportReturnEvent, new RoutedEventHandler(OnMyHeaderPanelReportReturn));
        }

        ~SmartMonkey()
        {
            SMKNotifier notifierInstance = SMKNotifier.GetInstance();
            notifierInstance.GoToTalkDel -= GoToTalkPerNotification;

            TimerManager timerManager = TimerManager.GetInstance();
            timerManager.HandleInformItemsDel -= HandleInformItems;
            TimerManager timerManager1 = TimerManager.GetInstance();
            timerManager1.HandleActionItemsDel -= HandleActionItems;
            TimerManager timerManager2 = TimerManager.GetInstance();
            timerManager2.ShowPopupNotificationsDel -= ShowPopupNotification;
            FloatingNotificationPanel.ShowMainWindowDel -= OnShowMainWindow;
            AddonEventManager.ApplicationClosing -= OnApplicationClosing;

        }
        public void CloseNotificationWindow()
        {
            Window notificationWindow = SMKNotifier.GetInstance();

            notificationWindow.Close();
        }

        /// <summary>
        /// Only a left click opens the notification view.
        /// </summary>
        private void OnClickNotifyIcon(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                UIUtility.ShowNotification(true);
            }
        }

        private void GoToTalkPerNotification(NotificationDataBindingDecorator notification)
        {
            if (notification != null)
            {
                // Only project and direct messages open a chat. If the sender is not in the cache,
                // nothing is published and nothing is logged.
                switch (notification.Type)
                {
                    case NotificationType.ProjectMessage:
                    case NotificationType.DirectMessage:
                        ChatEventArgs chatEventArgs = new ChatEventArgs();
                        object conversation = MonkeyDataCacheManager.GetUserOrProjectById(UserService.GetCurrentUserId(), notification.FromId);
                        if (conversation != null)
                        {
                            chatEventArgs.Conversation = ConversationFactory.CreateConversation(conversation);

                            ChatEvent chatEvent = ChatEvent.Instance;
                            chatEvent.Publish(chatEventArgs);
                        }
                        break;
                    default:
                        LogUtilities.LogWarn(this, "Invalid notification type!");
                        break;
                }
            }
        }

        // UI notification
        private void OnChatEvent(ChatEventArgs arg)
        {
            // Don't let message to yourself
            if (arg == null || arg.Conversation == null || arg.Conversation.Id == UserService.GetCurrentUserId())
            {
                return;
            }

            if (_signInManager.IsSignedInSMK())
            {
                if (arg.ShouldActivateTalkPage)
                {
                    ShowPanel(this.messagesPanel);
                }
            }
            else
            {
                SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.MessageBoxLogonBeforeSendMessage, this);
            }
        }

        /// <summary>
        /// The dependency property may only be set on the UI thread. Invoke blocks the caller until
        /// it is set.
        /// </summary>
        private void OnWorkSharingNotificationsUpdated(bool hasSharingNotifications)
        {
            Dispatcher.Invoke(() =>
            {
                this.HasWorkSharingNotifications = hasSharingNotifications;
            });
        }

        // Show the TimeLine for the active project
        private void ShowMyTimeLine()
        {
            // The timeline is pulled from the server only when signed in.
            if (_signInManager.IsSignedInSMK())
            {
                this.timelinesPanel.ViewModel.PullDataFromServer();
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (this._propertyChangedEventHandler != null)
            {
                this._propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Report return normal mode from full screen
        private void OnMyHeaderPanelReportReturn(object sender, RoutedEventArgs e)
        {
            // Show my header panel
            this.myHeaderPanel.Visibility = Visibility.Visible;
        }

        private void OnSignIn(SignInEventArgs args)
        {
            ShowPanel(this.projectsPanel);

            MessagingBroker.Instance().Start();
            TimerManager.GetInstance().StartTimers();
            // An empty property name tells WPF bindings that every property may have changed, so
            // all bound values are re-read.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Contacts belong to the signed-out user, so the list is emptied.
        /// </summary>
        private void OnSignOut(SignOutEventArgs args)
        {
            this.contactsPanel.Clear();
        }

        /// <summary>
        /// Timers stop before the messaging broker, the reverse of the start order in OnSignIn. The
        /// flag decides whether the health-check timer keeps running.
        /// </summary>
        private void OnPreSignOut(PreSignOutEventArgs args)
        {
            TimerManager.GetInstance().StopTimers(args.isKeepHealthCheckTimer);
            MessagingBroker.Instance().Stop();
        }

        /// <summary>
        /// Sign-in state can change off the UI thread, so the visibility changes are marshalled
        /// through the dispatcher. Only the SignInStatus property is acted on.
        /// </summary>
        private void OnSignInStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SignInStatus")
            {
                this.Dispatcher.Invoke(() =>
                {
                    OnSignInStateChangedImpl();
                });
            }
        }

        /// <summary>
        /// Statuses not listed leave every panel as it is. ProcessingSignOut does not touch the
        /// notify icon, so it keeps whatever visibility it had.
        /// </summary>
        private void OnSignInStateChangedImpl()
        {
            SMKSignInStatus signInStatus = _signInManager.SignInStatus;
            switch (signInStatus)
            {
                case SMKSignInStatus.ServiceUnavailable:
                case SMKSignInStatus.SignedOut:
                    this.waitingPanel.Visibility = Visibility.Visible;
                    this.mainGrid.Visibility = Visibility.Hidden;
                    this.signoutWaitingPanel.Visibility = Visibility.Hidden;
                    this.NotifyIcon.Visibility = Visibility.Hidden;
                    break;
                case SMKSignInStatus.SignedIn:
                    this.waitingPanel.Visibility = Visibility.Hidden;
                    this.mainGrid.Visibility = Visibility.Visible;
                    this.NotifyIcon.Visibility = Visibility.Visible;
                    this.signoutWaitingPanel.Visibility = Visibility.Hidden;
                    break;
                case SMKSignInStatus.ProcessingSignOut:
                    this.waitingPanel.Visibility = Visibility.Hidden;
                    this.mainGrid.Visibility = Visibility.Hidden;
                    this.signoutWaitingPanel.Visibility = Visibility.Visible;
                    break;
            }
        }

        // add UI delegate handler here...
        private void HandleInformItems(ObservableCollection<NotificationDataBindingDecorator> newInformItems)
        {
            // A null or empty batch returns without a dispatcher round trip.
            if (newInformItems != null && newInformItems.Count > 0)
            {
                // Each distinct sender gets one chat event carrying its message count, not one
                // event per item. For example, direct items from A, A, B publish two events with
                // counts 2 and 1.
                this.Dispatcher.Invoke(() =>
                {
                    // Direct message need send to Talk System
                    IEnumerable<string> userIdList = (from n in newInformItems
                                                      where n.Type == NotificationType.DirectMessage select n.FromId).Distinct();

                    foreach (var userId in userIdList)
                    {
                        // Senders for whom no user comes back are skipped, and nothing is
                        // published for anyone while not signed in.
                        UserDTO user = RestfulAPI.GetUserById(userId);
                        if (user != null)
                        {
                            UserDataBindingDecorator userInfo = new UserDataBindingDecorator(user, null);
                            if (_signInManager.IsSignedInSMK())
                            {
                                ChatEvent chatEvent = ChatEvent.Instance;
                                ChatEventArgs chatEventArgs = new ChatEventArgs()
                                {
                                    Conversation = ConversationFactory.CreateConversation(userInfo),
                                    ShouldActivateTalkPage = false,
                                    NewMessageCount = newInformItems.Count(n => n.FromId == userId && n.Type == NotificationType.DirectMessage)
                                };

                                chatEvent.Publish(chatEventArgs);
                            }
                        }
                    }

                    // Project message need send to Talk System
                    IEnumerable<string> projectIdList = (from n in newInformItems
                                                         where n.Type == NotificationType.ProjectMessage select n.FromId).Distinct();

                    foreach (var projectId in projectIdList)
                    {
                        // Only projects already in the projects panel's list get an event;
                        // messages for any other project are dropped here.
                        ProjectDataBindingDecorator projectInfo = this.projectsPanel.ViewModel.Projects.FirstOrDefault(p => p.ProjectId == projectId);
                        if (projectInfo != null)
                        {
                            // Only handle ProjectMessage activity
                            ChatEvent chatEvent = ChatEvent.Instance;
                            ChatEventArgs chatEventArgs = new ChatEventArgs()
                            {
                                Conversation = ConversationFactory.CreateConversation(projectInfo),
                                ShouldActivateTalkPage = false,
                                NewMessageCount = newInformItems.Count(n => n.FromId == projectId && n.Type == NotificationType.ProjectMessage)
                            };

                            chatEvent.Publish(chatEventArgs);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs through the dispatcher so the cache and the header are changed on the UI thread.
        /// </summary>
        private void HandleActionItems(ObservableCollection<NotificationDataBindingDecorator> newActionItems)
        {
            this.Dispatcher.Invoke(() =>
            {

                CleanUreadMessageCacheFromRemovedProject(newActionItems);
                // The header count is the whole collection, including the RemovedFromProject items
                // handled above.
                this.myHeaderPanel.SetNotificationsNum(newActionItems.Count);
            });
        }

        /// <summary>
        /// The unread count is set to zero for each project the user was removed from. Distinct
        /// keeps repeated notices for one project to a single write.
        /// </summary>
        private void CleanUreadMessageCacheFromRemovedProject(ObservableCollection<NotificationDataBindingDecorator> newActionItems)
        {
            IEnumerable<string> removedProjectIds = (from n in newActionItems
                                                     where n.Type == NotificationType.RemovedFromProject select n.ProjectId).Distinct();
            foreach (string projectId in removedProjectIds)
            {
                MonkeyDataCacheManager.GetUnreadMessageCache(UserService.GetCurrentUserId())[projectId] = 0;
            }
        }

        private void ShowPopupNotification()
        {
            // Popups are shown only if the check passes, evaluated on the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                // Will shown?
                if (UIUtility.WillShowNotificationPanel(this))
                {
                    // Show notification panel if there is any unread message
                    UIUtility.ShowNotification(false);
                }
            });
        }

        private void OnActivePanelChanged(ActivePanelChangedEventArgs arg)
        {
            string activePanel = arg.ActivePanel;
            if (String.IsNullOrEmpty(activePanel))
            {
                return;
            }

            // Enum.Parse throws if the text is not an exact PanelType name. Names that parse but
            // have no case below leave the panels as they are.
            PanelType panelType = (PanelType)Enum.Parse(typeof(PanelType), activePanel);
            switch (panelType)
            {
                case PanelType.ProjectPanel:
                    ShowPanel(this.projectsPanel);
                    break;
                case PanelType.ContactPanel:
                    ShowPanel(this.myContacts);
                    break;
                case PanelType.MessagePanel:
                    ShowPanel(this.messagesPanel);
                    break;
                case PanelType.TimelinePanel:
                    ShowPanel(this.timelinesPanel);
                    break;
            }
        }

        /// <summary>
        /// Exactly one of the four panels ends up Visible and the rest Collapsed, so hidden panels
        /// take no layout space. If the argument is none of the four, all of them collapse.
        /// </summary>
        private void ShowPanel(UserControl uc)
        {
            // Leaving the contacts view always clears the contact list, including the switch to
            // projects on sign-in.
            if (uc != this.myContacts)
            {
                this.contactsPanel.Clear();
            }

            UserControl[] ucList = { this.projectsPanel, this.myContacts, this.messagesPanel, this.timelinesPanel };
            foreach (UserControl myUC in ucList)
            {
                if (myUC == uc)
                {
                    myUC.Visibility = Visibility.Visible;
                }
                else
                {
                    myUC.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The main window is shown only when the notification panel check allows it.
        /// </summary>
        private void OnShowMainWindow()
        {
            // Will shown?
            if (!UIUtility.WillShowNotificationPanel(this))
            {
                return;
            }

            UIUtility.ShowMainWindow(this);
        }

        private void OnApplicationClosing(object sender, EventArgs args)
        {
            // Collapsed rather than hidden, so the icon also gives up its layout space while the
            // application closes.
            NotifyIcon.Visibility = Visibility.Collapsed;
        }

        // INotifyPropertyChanged interface member
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Delegates are immutable, so Combine builds a new list. CompareExchange stores it
            // only if the field still holds the list it was built from; otherwise another thread
            // changed it in between and the loop retries with the fresh value.
            add
            {
                PropertyChangedEventHandler handler = _propertyChangedEventHandler;
                PropertyChangedEventHandler original;
                do
                {
                    original = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _propertyChangedEventHandler, newHandler, original);
                }
                while (handler != original);
            }
            // Same lock-free retry as add, so concurrent add and remove calls never lose a
            // subscriber.
            remove
            {
                PropertyChangedEventHandler handler = _propertyChangedEventHandler;
                PropertyChangedEventHandler original;
                do
                {
                    original = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _propertyChangedEventHandler, newHandler, original);
                }
                while (handler != original);
            }
        }

        /// <summary>
        /// The search bar
        /// </summary>
        [Category("Common Properties")]
        [DefaultValue("")]
        [Localizability(System.Windows.LocalizationCategory.Text)]
        public string SearchText
        {
            get
            {
                return (string)GetValue(SearchTextProperty);
            }
            set
            {
                SetValue(SearchTextProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for HasSharingNotifications.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HasWorkSharingNotificationsProperty =
            DependencyProperty.Register("HasWorkSharingNotifications", typeof(bool), typeof(SmartMonkey), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Whether or not the current screen has a WorkSharing notification.
        /// </summary>
        [Localizability(System.Windows.LocalizationCategory.Text)]
        [Category("Common Properties")]
        [DefaultValue("")]
        public bool HasWorkSharingNotifications
        {
            get { return (bool)GetValue(HasWorkSharingNotificationsProperty); }
            set { SetValue(HasWorkSharingNotificationsProperty, value); }
        }
    }
}
