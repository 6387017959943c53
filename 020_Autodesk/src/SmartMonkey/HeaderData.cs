/*
 * Holds the counts, last chat user id, alert contexts, user data, active panel and active model
 * timeline that a header view binds to, and raises PropertyChanged when they change. The
 * constructor seeds a placeholder user and subscribes to the sign-in, sign-out and
 * timeline-filters-updated events. Each of these handlers looks up a user's cached timeline
 * filters and assigns the item with one fixed Id, or null, to ActiveModelTimeline. The count, chat
 * id and timeline setters notify with their own property name. The context, user data and panel
 * setters notify with an empty name, which WPF treats as every property having changed.
 */
namespace Autodesk.SmartMonkey
{
    using global::SmartMonkey.Common;
    using Autodesk.SmartMonkey.Contract.DataContracts;
    using Autodesk.SmartMonkey.DBAPI;
    using Autodesk.SmartMonkey.Events;
    using Autodesk.SmartMonkey.ViewModels;
    using System;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// User data model used for databinding to header control in SmartMonkeyView user control.
    /// </summary>
    internal class HeaderData : INotifyPropertyChanged
    {
        private int m_actionItemsCount;
        private int m_unreadMessagesCount;
        private int m_worksharingNotificationsCount;
        /// <summary>
        /// Starts as an empty string, so LastChatUserId reads as non-null until a caller assigns
        /// null.
        /// </summary>
        private string m_lastChatUserId = string.Empty;
        private AlertContext m_context;
        private ChatAlertContext m_chatContext;
        private UserDataBindingDecorator m_userData;
        private PanelType m_activePanel;
        private TimelineFilterDecorator _activeModelTimeline;

        public HeaderData()
        {
            // A placeholder user with an empty name, Available status and a local avatar image, so
            // UserData is non-null and bindable before anyone signs in.
            UserDTO user = new UserDTO();
            user.DisplayName = String.Empty;
            user.Status = UserOnlineStatus.Available;
            user.AvatarPath = "../Resources/Header/user_X25.png";
            this.m_userData = new UserDataBindingDecorator(user, null);

            // All three handlers recompute ActiveModelTimeline, so sign-in, sign-out and filter
            // updates each replace it and raise a notification when the result differs.
            SignInEvent.Instance.Subscribe(this.OnSignIn);
            SignOutEvent.Instance.Subscribe(this.OnSignOut);
            TimelineFiltersUpdatedEvent.Instance.Subscribe(this.OnTimelineFilterUpdated);
        }

        public int ActionItemsCount
        {
            get
            {
                return m_actionItemsCount;
            }

            set
            {
                // The equality guard means assigning the same count raises no PropertyChanged; the
                // other counters and LastChatUserId follow the same pattern.
                if (this.m_actionItemsCount == value)
                {
                    return;
                }

                this.m_actionItemsCount = value;
                this.NotifyPropertyChanged("ActionItemsCount");
            }
        }

        public int UnreadMessagesCount
        {
            get
            {
                return m_unreadMessagesCount;
            }

            set
            {
                if (this.m_unreadMessagesCount == value)
                {
                    return;
                }

                this.m_unreadMessagesCount = value;
                this.NotifyPropertyChanged("UnreadMessagesCount");
            }
        }

        public int WorksharingNotificationsCount
        {
            get
            {
                return m_worksharingNotificationsCount;
            }

            set
            {
                if (this.m_worksharingNotificationsCount == value)
                {
                    return;
                }

                this.m_worksharingNotificationsCount = value;
                this.NotifyPropertyChanged("WorksharingNotificationsCount");
            }
        }

        public string LastChatUserId
        {
            get
            {
                return m_lastChatUserId;
            }

            set
            {
                if (m_lastChatUserId == value)
                {
                    return;
                }

                m_lastChatUserId = value;
                NotifyPropertyChanged("LastChatUserId");
            }
        }

        public TimelineFilterDecorator ActiveModelTimeline
        {
            get
            {
                return _activeModelTimeline;
            }

            set
            {
                // Notifies only when the new value differs under !=, so a handler that yields the
                // same item again raises nothing.
                if (value != _activeModelTimeline)
                {
                    _activeModelTimeline = value;
                    NotifyPropertyChanged("ActiveModelTimeline");
                }
            }
        }

        public AlertContext AlertContext
        {
            get
            {
                return m_context;
            }

            set
            {
                if (m_context == value)
                {
                    return;
                }

                m_context = value;
                // An empty property name tells bindings that any property on this object may have
                // changed, so the whole header refreshes, not just AlertContext.
                NotifyPropertyChanged("");
            }
        }

        public ChatAlertContext ChatAlertContext
        {
            get
            {
                return m_chatContext;
            }

            set
            {
                if (m_chatContext == value)
                {
                    return;
                }

                m_chatContext = value;
                NotifyPropertyChanged("");
            }
        }

        public UserDataBindingDecorator UserData
        {
            get
            {
                return m_userData;
            }

            set
            {
                // Null is ignored, so UserData keeps its last non-null value. There is no equality
                // check, so assigning the same decorator again still notifies.
                if (value == null)
                {
                    return;
                }

                m_userData = value;
                NotifyPropertyChanged("");
            }
        }

        public PanelType ActivePanel
        {
            get
            {
                return m_activePanel;
            }

            set
            {
                if (m_activePanel != value)
                {
                    m_activePanel = value;
                    // Bindings are notified before ActivePanelChangedEvent is published, and
                    // value.ToString() sends the enum member's name, not its number.
                    NotifyPropertyChanged("");
                    ActivePanelChangedEvent.Instance.Publish(new ActivePanelChangedEventArgs() { ActivePanel = value.ToString() });
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached. The default empty name
        /// means all properties changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Event handler for the timeline filters updated event.
        /// </summary>
        /// <param name="arg">Event arguments.</param>
        private void OnTimelineFilterUpdated(TimelineFiltersUpdatedEventArgs arg)
        {
            // Among the filters cached for the event's user, picks the one whose Id equals this
            // fixed string. FirstOrDefault yields null when none matches, which clears
            // ActiveModelTimeline.
            this.ActiveModelTimeline = DB.MonkeyDataCacheManager.GetTimelineFilterDataCache(arg.UserId).Items
                .Where(x => x.Id == "A69A0E97-C2D8-4633-9B3C-F736428E9E77").FirstOrDefault();
        }

        /// <summary>
        /// Event handler for the sign in event.
        /// </summary>
        /// <param name="arg">Event arguments.</param>
        private void OnSignIn(SignInEventArgs arg)
        {
            this.ActiveModelTimeline = DB.MonkeyDataCacheManager.GetTimelineFilterDataCache(arg.UserId).Items
                .Where(x => x.Id == "A69A0E97-C2D8-4633-9B3C-F736428E9E77").FirstOrDefault();
        }

        /// <summary>
        /// Event handler for the sign out event.
        /// </summary>
        /// <param name="arg">Event arguments.</param>
        private void OnSignOut(SignOutEventArgs arg)
        {
            // Unlike the other two handlers, this one does not take the id from the event args; it
            // uses UserService's current user id.
            this.ActiveModelTimeline = DB.MonkeyDataCacheManager.GetTimelineFilterDataCache(UserService.GetCurrentUserId()).Items
                .Where(x => x.Id == "A69A0E97-C2D8-4633-9B3C-F736428E9E77").FirstOrDefault();
        }
    }
}
