/*
 * Represents a one-on-one chat with a single contact as a bindable conversation. It relays the
 * contact's OnlineStatus changes as its own. It reads messages from the current user's private
 * chat cache, keyed by the contact's user id, and writes new and history messages through
 * MonkeyDataCacheManager. Equality and the hash code use only Id, so two instances for the same
 * contact count as equal in collections.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Microsoft.Practices.Prism.ViewModel;
using SmartMonkey.Common;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Autodesk.SmartMonkey.ViewModels
{
    public class PrivateConversation : NotificationObject, IConversation
    {
        /// <summary>
        /// Must not be null: the constructor subscribes to its PropertyChanged, and most properties
        /// dereference it without a check.
        /// </summary>
        private UserDataBindingDecorator m_contact;
        /// <summary>
        /// The flag behind ReceivedNewMsg; it starts false.
        /// </summary>
        private bool bRevceivedNew = false;

        public PrivateConversation(UserDataBindingDecorator user)
        {
            m_contact = user;
            // The handler stays attached for as long as the contact lives, so the contact's event
            // keeps this conversation reachable.
            m_contact.PropertyChanged += new PropertyChangedEventHandler(Contact_PropertyChanged);
        }

        /// <summary>
        /// Only OnlineStatus is forwarded; changes to the contact's name or avatar raise nothing
        /// here, so bindings to DisplayName or AvatarPath are not updated by this object.
        /// </summary>
        void Contact_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OnlineStatus")
            {
                RaisePropertyChanged(()=>OnlineStatus);
            }
        }

        public UserDataBindingDecorator Contact
        {
            get
            {
                return m_contact;
            }
        }

        /// <summary>
        /// The contact's id while the contact is not Offline, otherwise an empty array, so nothing
        /// is addressed to an offline contact.
        /// </summary>
        public string[] ToIds
        {
            get
            {
                if (m_contact != null && m_contact.OnlineStatus != UserOnlineStatus.Offline)
                {
                    return new string[] { m_contact.GetId() };
                }
                return new string[] { };
            }
        }

        public bool ReceivedNewMsg
        {
            get
            {
                return bRevceivedNew;
            }
            // Raises PropertyChanged only when the value actually changes.
            set
            {
                if (bRevceivedNew != value)
                {
                    bRevceivedNew = value;
                    RaisePropertyChanged(() => ReceivedNewMsg);
                }
            }
        }

        public string Id
        {
            get
            {
                return Contact.UserId;
            }
        }

        public string DisplayName
        {
            get
            {
                return Contact.UserName;
            }
        }

        public string AvatarPath
        {
            get
            {
                return Contact.AvatarPath;
            }
        }

        public object Target
        {
            get
            {
                return m_contact;
            }
        }

        public UserOnlineStatus OnlineStatus
        {
            get
            {
                return m_contact.OnlineStatus;
            }
        }

        public ChatType ChatType
        {
            get
            {
                return ChatType.OneOnOne;
            }
        }

        /// <summary>
        /// Uses the same Offline test as ToIds, so video chat is offered exactly when the contact
        /// is a recipient.
        /// </summary>
        public bool CanVideoChat
        {
            get
            {
                return Contact.OnlineStatus != UserOnlineStatus.Offline;
            }
        }

        /// <summary>
        /// Read from the cache again on every get. It returns null when the current user has no
        /// private chat cache or its data is missing, so callers must handle null.
        /// </summary>
        public ObservableCollection<TalkMessageDecoratorBase> Messages
        {
            get
            {
                var pChache = MonkeyDataCacheManager.GetPrivateChatDataCache(UserService.GetCurrentUserId());
                if (pChache == null || pChache.DataCache == null)
                {
                    return null;
                }

                return pChache.GetPrivateChatCacheItem(Id);
            }
        }

        /// <summary>
        /// Forwards to the cache manager; the two ids come from the caller, not from this
        /// conversation.
        /// </summary>
        public bool AddTalkMessage(string curUserId, string TargetId, TalkMessageDecoratorBase message)
        {
            return MonkeyDataCacheManager.AddPrivateTalkMessage(curUserId, TargetId, message);
        }

        public bool AddHistoryMessage(string curUserId, string TargetId, TalkMessageDecoratorBase message)
        {
            return MonkeyDataCacheManager.AddHistoryPrivateMessage(curUserId, TargetId, message);
        }

        /// <summary>
        /// Builds an outgoing request addressed to the contact's Id, with the sender's id and
        /// display name from UserService and ChatType OneOnOne. Unlike the project version, it sets
        /// no ProjectName or UserIds.
        /// </summary>
        public Message_Send_Request CreateMessageSendRequest(string msg, bool containsFile, FileData files)
        {
            return new Message_Send_Request()
            {
                ToId = Id,
                FromUserId = UserService.GetCurrentUserId(),
                FromUserName = UserService.GetInstance().Profile.DisplayName,
                Message = msg,
                ContainsFile = containsFile,
                ChatType = ChatType,
                FileData = files,
            };
        }

        /// <summary>
        /// Any PrivateConversation with the same Id is equal. GetHashCode agrees with this by
        /// hashing Id, and gives 0 for a null Id.
        /// </summary>
        public override bool Equals(object obj)
        {
            PrivateConversation target = obj as PrivateConversation;

            return target != null && Id == target.Id;
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }
    }
}
