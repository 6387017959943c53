/*
 * Represents a project's group chat as a bindable conversation over a project decorator. Its id,
 * name and avatar come from the project. Messages are read from the current user's project chat
 * cache by project id and written through MonkeyDataCacheManager's group-message methods. Outgoing
 * requests and ToIds both take their recipients from the project's members and leave out the
 * current user. Equality uses only Id.
 */
using Autodesk.SmartMonkey.Compatibility.CollectionExtension.Collection;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Microsoft.Practices.Prism.ViewModel;
using SmartMonkey.Common;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Autodesk.SmartMonkey.ViewModels
{
    public class ProjectConversation : NotificationObject, IConversation
    {
        /// <summary>
        /// Must not be null in practice: the constructor subscribes to project.PropertyChanged, and
        /// Id, DisplayName and AvatarPath dereference it without the checks that
        /// CreateMessageSendRequest and ToIds make.
        /// </summary>
        private ProjectDataBindingDecorator m_project = null;

        public ProjectConversation(ProjectDataBindingDecorator project)
        {
            m_project = project;
            project.PropertyChanged += OnProjectPropertyChanged;
        }

        /// <summary>
        /// A project rename updates DisplayName bindings; no other project property is forwarded.
        /// </summary>
        private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProjectName")
            {
                RaisePropertyChanged(() => DisplayName);
            }
        }


        public ProjectDataBindingDecorator Project
        {
            get { return m_project; }
        }

        public bool AddTalkMessage(string curUserId, string TargetId, TalkMessageDecoratorBase message)
        {
            return MonkeyDataCacheManager.AddGroupTalkMessage(curUserId, TargetId, message);
        }

        public bool AddHistoryMessage(string curUserId, string TargetId, TalkMessageDecoratorBase message)
        {
            return MonkeyDataCacheManager.AddHistoryGroupMessage(curUserId, TargetId, message);
        }

        /// <summary>
        /// Returns null when there is no project or no member list, so callers must check. UserIds
        /// lists the user id of every member except the current user, online or not, and needs each
        /// member to have a User. For example, members A and B plus current user C give [A, B].
        /// </summary>
        public Message_Send_Request CreateMessageSendRequest(string msg, bool containsFile, FileData files)
        {
            if (m_project == null)
            {
                return null;
            }

            ObservableCollection<MembershipDecorator> members = m_project.Members;
            if (members == null)
            {
                return null;
            }

            return new Message_Send_Request()
            {
                ToId = Id,
                FromUserId = UserService.GetCurrentUserId(),
                FromUserName = UserService.GetInstance().Profile.DisplayName,
                Message = msg,
                ContainsFile = containsFile,
                ChatType = ChatType,
                FileData = files,
                ProjectName = DisplayName,
                UserIds = members.Where(x => x.User.UserId != UserService.GetCurrentUserId()).Select(x => x.User.UserId).ToArray(),
            };
        }

        /// <summary>
        /// Unlike UserIds in the request, this also drops Offline members; a member with no User
        /// counts as Offline through GetOnlineStatus.
        /// </summary>
        public string[] ToIds
        {
            get
            {
                if (m_project != null && m_project.Members != null)
                {
                    // get all available users
                    string curId = UserService.GetCurrentUserId();
                    return m_project.Members
                        .Where(x => x.GetOnlineStatus() != UserOnlineStatus.Offline && x.GetId() != curId)
                        .Select(t => t.GetId()).ToArray();
                }

                return new string[] { };
            }
        }

        public string Id
        {
            get { return Project.ProjectId; }
        }

        public string DisplayName
        {
            get { return Project.ProjectName; }
        }

        public string AvatarPath
        {
            get { return Project.Profile; }
        }

        public object Target
        {
            get { return m_project; }
        }

        /// <summary>
        /// Always Offline, while CanVideoChat is always true.
        /// </summary>
        public UserOnlineStatus OnlineStatus
        {
            get { return UserOnlineStatus.Offline; }
        }

        public ChatType ChatType
        {
            get { return ChatType.Project; }
        }

        public bool CanVideoChat
        {
            get { return true; }
        }

        /// <summary>
        /// Fetched from the cache on every read; it is null when the current user's project chat
        /// cache or its data is missing.
        /// </summary>
        public ObservableCollection<TalkMessageDecoratorBase> Messages
        {
            get
            {
                var pChache = MonkeyDataCacheManager.GetProjectChatDataCache(UserService.GetCurrentUserId());
                if (pChache == null || pChache.DataCache == null)
                {
                    return null;
                }

                return pChache.GetProjectChatCacheItem(Id);
            }
        }

        /// <summary>
        /// Any ProjectConversation with the same Id is equal; the hash uses the same Id, and is 0
        /// for a null Id.
        /// </summary>
        public override bool Equals(object obj)
        {
            ProjectConversation target = obj as ProjectConversation;

            return target != null && Id == target.Id;
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }
    }
}
