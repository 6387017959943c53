using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.BinderValueConverter;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.UserControls;
using Autodesk.SmartMonkey.API;
using System.Diagnostics;
using Autodesk.SmartMonkey.Resources;
using SmartMonkey.Common;
using Autodesk.SmartMonkey.Contract.DataContracts;
using System.Globalization;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for MyHeaderPanel.xaml
    /// </summary>
    public partial class MyHeaderPanel
    {
        /// <summary>
        /// Registered once per type. The ReportReturn accessors go through AddHandler and
        /// RemoveHandler, so handlers attached on ancestor elements also receive it as it bubbles.
        /// </summary>
        public static readonly RoutedEvent ReportReturnEvent = EventManager.RegisterRoutedEvent("ReportReturn", RoutingStrategy.Bubble, typeof(EventHandler<ReportReturnEventArgs>), typeof(MyHeaderPanel));

        public class ReportReturnEventArgs : RoutedEventArgs
        {
            public ReportReturnEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        }

        public event RoutedEventHandler ReportReturn
        {
            add { AddHandler(ReportReturnEvent, value); }
            remove { RemoveHandler(ReportReturnEvent, value); }
        }

        HeaderData m_headerData = new HeaderData();
        private ISignInManager _signInManager = ServiceFactory.CreateSignInManager();
        private IAddonService _addon = ServiceFactory.CreateAddonService();

        public MyHeaderPanel()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against m_headerData, so writes to it are what change
            // the header.
            DataContext = m_headerData;
            // These subscriptions are made per instance and are not removed anywhere in this
            // class.
            SignOutEvent.Instance.Subscribe(OnSignOut);
            SignInEvent.Instance.Subscribe(OnSignIn);
            ChatEvent.Instance.Subscribe(OnChatEvent);
            MonkeyDataCacheManager.OnUnreadMessageUpdate += OnUnreadMessageUpdate;
            UserService.GetInstance().UpdateUserProfileToPanelDel += UpdateCurUserInfo;
        }
        
        public BitmapImage UserHeader { get { return (BitmapImage)headerImg.Source; } }

        #region Private Method
        public void UpdateCurUserInfo()
        {
            var result = UserService.GetInstance().Profile;
            // With no profile, the header shows a placeholder offline user instead of keeping the
            // previous user's data.
            if (result == null)
            {
                m_headerData.UserData.Synch(new UserDTO { DisplayName = Autodesk.SmartMonkey.Resources.Resources.InvalidUserName,
                                                          AvatarPath = "../Resources/Header/user_X25.png",
                                                          Status = UserOnlineStatus.Offline });
                return;
            }
            m_headerData.UserData.Synch(result);
            // A profile reported offline is set back to online in the background. The local
            // UserData keeps the offline status it was just synced with.
            if (result.Status == UserOnlineStatus.Offline)
            {
                // Runs off the UI thread. The continuation runs only when the call faults, so
                // t.Exception is non-null there and the failure is only logged.
                Task.Factory.StartNew(() => RestfulAPI.SetOnlineStatus(UserOnlineStatus.Available))
                .ContinueWith(t =>
                {
                    Exception e = t.Exception.InnerException;
                    LogUtilities.LogWarn(this, e.ToString(), e);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }
        public void SetNotificationsNum(int num)
        {
            if (m_headerData == null)
                return;
            m_headerData.ActionItemsCount = num;
        }
        public void SetNotificationContext(AlertContext ac)
        {
            if (m_headerData == null)
                return;
            m_headerData.AlertContext = ac;
        }
        
        public void SetChatNotificationContext(ChatAlertContext cac)
        {
            if (m_headerData == null)
                return;
            m_headerData.ChatAlertContext = cac;
        }

        private void OnUserIconClick(object sender, RoutedEventArgs e)
        {
            btnName.ContextMenu.PlacementTarget = btnName;
            btnName.ContextMenu.Placement = PlacementMode.Bottom;
            btnName.ContextMenu.IsOpen = true;
        }

        private void OnStatusAvailable(object sender, RoutedEventArgs e)
        {
            ChangeOnlineStatus(UserOnlineStatus.Available);
        }

        private void OnStatusBusy(object sender, RoutedEventArgs e)
        {
            ChangeOnlineStatus(UserOnlineStatus.Busy);
        }

        private void OnStatusOffline(object sender, RoutedEventArgs e)
        {
            ChangeOnlineStatus(UserOnlineStatus.Offline);
        }

        private void ChangeOnlineStatus(UserOnlineStatus status)
        {
            // Nothing is sent when signed out or when the status is unchanged. For example,
            // choosing Busy twice sends one request.
            if (_signInManager.IsSignedInSMK() && m_headerData.UserData.OnlineStatus != status)
            {
                // Updates the header, then the server (synchronously, on the UI thread), then the
                // cached record of the current user if there is one.
                m_headerData.UserData.OnlineStatus = status;
                RestfulAPI.SetOnlineStatus(status);
                var userId = UserService.GetCurrentUserId();
                var userInDb = MonkeyDataCacheManager.GetUserDataCache(userId).Get(userId);
                if (userInDb != null)
                    userInDb.OnlineStatus = status;
            }
        }

        private void OnStatusSignOut(object sender, RoutedEventArgs e)
        {
            m_headerData.UserData.OnlineStatus = UserOnlineStatus.Available; //reset so it's correct by default for next sign in
            _signInManager.SignOutA360();
        }

        private void OnProfileClick(object sender, RoutedEventArgs e)
        {
            UserService userService = UserService.GetInstance();
            if (_signInManager.IsSignedInSMK())
            {
                try
                {
                    // The profile address is built from the server URL and the user name, then
                    // passed through the redirect helper. Any failure, including from
                    // Process.Start, is only logged.
                    var url = String.Format("{0}/users/{1}/view", OAuthHelper.GetOxygenServerUrl(), userService.GetAutodeskUserName());
                    var cmd = OAuthHelper.GetRedirectUrl(url, "GET");
                    Process.Start(cmd);
                }
                catch (Exception ex)
                {
                    LogUtilities.LogWarn(this, ex.ToString(), ex);
                }
            }
            else
                MessageBox.Show(Autodesk.SmartMonkey.Resources.Resources.SignOnProfileMessage);
        }

        /// <summary>
        /// Clicked element names must match PanelType members. An unnamed element falls back to its
        /// parent's name, which is how the two unnamed images inside TimelinePanel select that
        /// panel.
        /// </summary>
        private void OnHeaderIconClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as FrameworkElement;
            if (btn == null)
                return;
            var name = (btn).Name;
            if (string.IsNullOrEmpty(name))
            {
                //we might be inside a stack panel, need to get the real target
                var parent = btn.Parent as FrameworkElement;
                name = parent == null ? null : parent.Name;
                if (String.IsNullOrEmpty(name))
                    return;
            }

            if (m_headerData != null)
            {
                // Enum.Parse throws for a name that is not a PanelType member, so any new x:Name
                // wired to this handler needs a matching enum value.
                var ap = (PanelType)Enum.Parse(typeof(PanelType), name);
                m_headerData.ActivePanel = ap;
            }
        }

        private void OnPreference(object sender, RoutedEventArgs e)
        {
            PreferenceDialog dialog = new PreferenceDialog() {Owner = Application.Current.MainWindow};
            dialog.ShowDialog();
        }

        private void OnSignOut(SignOutEventArgs arg)
        {
            m_headerData.UserData.OnlineStatus = UserOnlineStatus.Available; //reset so it's correct by default for next sign in
            // Sign-out returns to the project panel and reloads the header, which shows the
            // placeholder user when no profile remains.
            m_headerData.ActivePanel = PanelType.ProjectPanel;
            UpdateCurUserInfo();
        }

        private void OnSignIn(SignInEventArgs arg)
        {
            if (m_headerData != null)
            {
                // Counters are zeroed before the new session's data arrives, so the previous
                // account's badges do not carry over.
                m_headerData.UnreadMessagesCount = 0;
                m_headerData.ActionItemsCount = 0;
            }

            UpdateCurUserInfo();
        }

        private void OnChatEvent(ChatEventArgs arg)
        {
            //Don't show msg count if we don't have any data[conversation or currentusr]
            if (arg == null || arg.Conversation == null || arg.Conversation.Id == UserService.GetCurrentUserId())
                return;

            // Only chat events that ask for it switch to the message panel.
            if (arg.ShouldActivateTalkPage && m_headerData != null)
                m_headerData.ActivePanel = PanelType.MessagePanel;
        }

        public void OnUnreadMessageUpdate()
        {
            // Both values come from the current user's unread cache.
            m_headerData.LastChatUserId = MonkeyDataCacheManager.GetUnreadMessageCache(UserService.GetCurrentUserId()).LastTalkTargetId;
            int unreadMessageCount = MonkeyDataCacheManager.GetUnreadMessageCache(UserService.GetCurrentUserId()).UnreadMessageCount;
            if (unreadMessageCount != m_headerData.UnreadMessagesCount)
            {
                m_headerData.UnreadMessagesCount = unreadMessageCount;
            }
        }
        #endregion
    }

    /// <summary>
    /// Badge text: 0 to 9 are shown as they are, and 10 or more are shown as "9+". A value that is
    /// not an int is logged and shown as an empty string.
    /// </summary>
    public class NotificationCountToString : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var count = (int)value;
                return count > 9 ? "9+" : count.ToString();
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(typeof(NotificationCountToString), e.ToString(), e);
                return string.Empty;
            }
        }
    }
}
