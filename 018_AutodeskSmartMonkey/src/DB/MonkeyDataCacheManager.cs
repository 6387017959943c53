/*
 * Static access layer over per-user caches: each call takes a user id, fetches that user's
 * MonkeyDataCacheItem from MonkeyDataCache.MonkeyDataCacheInstance, and works on one of its
 * sub-caches, giving null or false when the item or sub-cache is absent. The Update methods first
 * fetch fresh data through RestfulAPI, then run CacheSynchServerHelper.SynchWithServer inside
 * DBProxyHelper.DBProxy.Invoke, passing a factory that wraps each DTO in its decorator. The chat
 * methods merge incoming or historical messages into per-friend or per-project observable
 * collections, matching on local or server message ids. GetUserOrProjectById is the shared
 * resolver that the recent-chat conversion and the send-result update use to tell whether an id
 * names a user or a project.
 */
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.SDK;
using Autodesk.SmartMonkey.SDK.Model;
using System;
using System.Linq;
using SmartMonkey.Common;
using SmartMonkeyDB.Interface;
using Autodesk.SmartMonkey.Contract.DataContracts;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.SmartMonkey.DB
{
    public class MonkeyDataCacheManager
    {
        /// <summary>
        /// Parameterless callback type for the static hook below.
        /// </summary>
        public delegate void OnUnreadMessageUpdateDelegate();
        /// <summary>
        /// Static, so one subscriber list is shared across every user's cache; assigning with =
        /// replaces any handlers already attached.
        /// </summary>
        public static OnUnreadMessageUpdateDelegate OnUnreadMessageUpdate;

        /// <summary>
        /// Every getter follows the same pattern: null when no cache item exists for userId,
        /// otherwise the sub-cache as stored, which may itself be null.
        /// </summary>
        public static UserDataCache GetUserDataCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.UsersDataCache;
        }

        public static ContactCache GetContactCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.ContactCache;
        }

        public static ProjectCache GetProjectCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.ProjectCache;
        }

        public static CategoryDataCache GetCategoryDataCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.CategoryDataCache;
        }

        public static PrivateChatDataCache GetPrivateChatDataCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.PrivateChatDataCache;
        }

        public static ProjectChatDataCache GetProjectChatDataCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.ProjectChatDataCache;
        }

        public static ChatHistoryCache GetChatHistoryCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.ChatHistoryCache;
        }

        public static TimelineFilterDataCache GetTimelineFilterDataCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.TimelineFilterDataCache;
        }

        public static WorkboardCache GetWorkboardDataCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.WorkboardCache;
        }

        public static LastTalkDataCache GetLastTalkDataCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.LastTalkDataCache;
        }

        /// <summary>
        /// Builds a recent-chat entry, or returns null when the record has no LastTime, the user
        /// has no cache item or WorkboardCache, the id cannot be resolved or created, or the chat
        /// type is neither OneOnOne nor Project.
        /// </summary>
        public static RecentChatDataBinding RecentChatRecordDTOToDataBinding(RecentChatRecordDTO record, string userId)
        {
            if (record.LastTime == null)
            {
                return null;
            }

            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (mdci == null || mdci.WorkboardCache == null)
            {
                return null;
            }

            // Resolves the record id against the cached projects and users, and falls back to a
            // placeholder user or project when nothing matches.
            object userOrProject = MonkeyDataCacheManager.GetOrCreateUserOrProjectByChatRecord(userId, record);
            if (userOrProject == null)
            {
                return null;
            }

            // The cast that follows assumes a OneOnOne record resolved to a
            // UserDataBindingDecorator and a Project record to a ProjectDataBindingDecorator.
            if (record.Type == ChatType.OneOnOne)
            {
                return new RecentChatUserDataBindingDecorator((UserDataBindingDecorator)userOrProject, (DateTime)record.LastTime, null);
            }
            else if (record.Type == ChatType.Project)
            {
                return new RecentChatProjectDataBindingDecorator((ProjectDataBindingDecorator)userOrProject, (DateTime)record.LastTime);
            }

            return null;
        }

        public static NotificationDataCache GetNotificationDataCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.NotificationDataCache;
        }

        public static UnreadMessageCache GetUnreadMessageCache(string userId)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            return mdci == null ? null : mdci.UnreadMessageCache;
        }

        /// <summary>
        /// Nothing happens when hostId is empty, users is null or the host has no user cache; no
        /// result is reported to the caller.
        /// </summary>
        public static void UpdateUserCache(string hostId, IEnumerable<UserDTO> users)
        {
            if (string.IsNullOrEmpty(hostId) || users == null)
            {
                return;
            }

            UserDataCache userCache = MonkeyDataCacheManager.GetUserDataCache(hostId);
            if (userCache == null)
            {
                return;
            }

            // The sync runs through DBProxy.Invoke, and each DTO is wrapped with hostId as its
            // owner. The trailing flag is true here, as for the user sync in UpdateContacts, and
            // false for the contact, category and filter syncs.
            DBProxyHelper.DBProxy.Invoke(new Action(delegate
            {
                CacheSynchServerHelper.SynchWithServer(userCache, users, delegate(UserDTO x)
                {
                    return new UserDataBindingDecorator(x, hostId);
                },
                true);
            }));
        }

        /// <summary>
        /// The contact book is fetched from the server before userId is checked. The result is
        /// false only when the cache item or any of its user, category or contact caches is
        /// missing. A null book or an empty userId still returns true, so true does not mean a sync
        /// ran.
        /// </summary>
        public static bool UpdateContacts(string userId)
        {
            ContactBookDTO book = RestfulAPI.GetContactBook();
            if (book != null && !string.IsNullOrEmpty(userId))
            {
                MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
                if (mdci == null || mdci.UsersDataCache == null || mdci.CategoryDataCache == null || mdci.ContactCache == null)
                {
                    return false;
                }

                // Users are synced first from each contact's Profile, then the contacts
                // themselves, then the categories, all in one delegate handed to DBProxy.Invoke.
                DBProxyHelper.DBProxy.Invoke(new Action(delegate
                {
                    CacheSynchServerHelper.SynchWithServer(mdci.UsersDataCache,
                                                           book.Contacts.Select(x => x.Profile),
                                                           delegate(UserDTO x)
                                                           {
                                                               return new UserDataBindingDecorator(x, userId);
                                                           },
                                                           true);

                    CacheSynchServerHelper.SynchWithServer(mdci.ContactCache,
                                                           book.Contacts,
                                                           delegate(ContactDTO x)
                                                           {
                                                               return new ContactDecorator(x, userId);
                                                           },
                                                           false);

                    // The category sync is skipped while this user is editing a category or
                    // category sync is paused, so the category cache keeps its current items until
                    // a later call.
                    if (!CategoryEditingManager.IsEditingCategory(userId) && !CategoryEditingManager.IsPauseSyncCategory())
                    {
                        CacheSynchServerHelper.SynchWithServer(mdci.CategoryDataCache,
                                                               book.Categories,
                                                               delegate(CategoryDTO x)
                                                               {
                                                                   // The factory gets the cache's current Items
                                                                   // together with each incoming CategoryDTO.
                                                                   return CategoryFactory.GenerateCategory(x, mdci.CategoryDataCache.Items);
                                                               },
                                                               false);
                    }
                }));
            }

            return true;
        }

        /// <summary>
        /// The filters are fetched first. The result is false when the server returns null or the
        /// user has no filter cache, and true once the sync has been handed to DBProxy.Invoke.
        /// </summary>
        public static bool UpdateTimelineFilters(string id)
        {
            IList<ActivityFilterResponseDTO> filters = RestfulAPI.GetActivityFilters(id);
            if (filters == null)
            {
                return false;
            }

            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(id);
            if (mdci == null || mdci.TimelineFilterDataCache == null)
            {
                return false;
            }

            DBProxyHelper.DBProxy.Invoke(new Action(() =>
            {
                CacheSynchServerHelper.SynchWithServer(mdci.TimelineFilterDataCache,
                                                       filters,
                                                       delegate(ActivityFilterResponseDTO x)
                                                       {
                                                           return new TimelineFilterDecorator(x);
                                                       },
                                                       false);
            }));

            return true;
        }

        /// <summary>
        /// Validates the inputs, then merges a live message into the conversation with friendId
        /// using AddTalkMessage. The private chat cache and its DataCache must both exist.
        /// </summary>
        public static bool AddPrivateTalkMessage(string id, string friendId, TalkMessageDecoratorBase message)
        {
            if (message == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(friendId))
            {
                return false;
            }

            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(id);
            if (mdci == null || mdci.PrivateChatDataCache == null || mdci.PrivateChatDataCache.DataCache == null)
            {
                return false;
            }

            ObservableCollection<TalkMessageDecoratorBase> privateChatCacheItem = mdci.PrivateChatDataCache.GetPrivateChatCacheItem(friendId);
            return MonkeyDataCacheManager.AddTalkMessage(privateChatCacheItem, message);
        }

        /// <summary>
        /// Same checks as AddPrivateTalkMessage, but merges through AddHistoryTalkMessage, which
        /// prepends the message and stops at 3000 items.
        /// </summary>
        public static bool AddHistoryPrivateMessage(string id, string friendId, TalkMessageDecoratorBase message)
        {
            if (message == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(friendId))
            {
                return false;
            }

            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(id);
            if (mdci == null || mdci.PrivateChatDataCache == null || mdci.PrivateChatDataCache.DataCache == null)
            {
                return false;
            }

            ObservableCollection<TalkMessageDecoratorBase> privateChatCacheItem = mdci.PrivateChatDataCache.GetPrivateChatCacheItem(friendId);
            return MonkeyDataCacheManager.AddHistoryTalkMessage(privateChatCacheItem, message);
        }

        /// <summary>
        /// Group version of AddPrivateTalkMessage, keyed by groupId in the project chat cache.
        /// </summary>
        public static bool AddGroupTalkMessage(string id, string groupId, TalkMessageDecoratorBase message)
        {
            if (message == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(groupId))
            {
                return false;
            }

            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(id);
            if (mdci == null || mdci.ProjectChatDataCache == null || mdci.ProjectChatDataCache.DataCache == null)
            {
                return false;
            }

            ObservableCollection<TalkMessageDecoratorBase> projectChatCacheItem = mdci.ProjectChatDataCache.GetProjectChatCacheItem(groupId);
            return MonkeyDataCacheManager.AddTalkMessage(projectChatCacheItem, message);
        }

        /// <summary>
        /// Group version of AddHistoryPrivateMessage, keyed by groupId in the project chat cache.
        /// </summary>
        public static bool AddHistoryGroupMessage(string id, string groupId, TalkMessageDecoratorBase message)
        {
            if (message == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(groupId))
            {
                return false;
            }

            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(id);
            if (mdci == null || mdci.ProjectChatDataCache == null || mdci.ProjectChatDataCache.DataCache == null)
            {
                return false;
            }

            ObservableCollection<TalkMessageDecoratorBase> projectChatCacheItem = mdci.ProjectChatDataCache.GetProjectChatCacheItem(groupId);
            return MonkeyDataCacheManager.AddHistoryTalkMessage(projectChatCacheItem, message);
        }

        /// <summary>
        /// Merges a live message and returns true when the collection changed or an item was
        /// updated. A new message is appended, so the newest message is at the end.
        /// </summary>
        public static bool AddTalkMessage(ObservableCollection<TalkMessageDecoratorBase> chatCacheItem, TalkMessageDecoratorBase message)
        {
            if (chatCacheItem == null)
            {
                return false;
            }

            // Text messages that are empty or only whitespace are rejected. Other message kinds
            // are accepted even when Message is blank.
            if (message.Message.Trim() == string.Empty && message is TextMessageDecorator)
            {
                return false;
            }

            // A message with no server id but with a local id has been sent locally and not yet
            // confirmed, so it is matched by LocalMessageId. A repeat updates the existing
            // object's TimeStamp and status in place instead of adding a second item.
            if (string.IsNullOrEmpty(message.MessageId) && !string.IsNullOrEmpty(message.LocalMessageId))
            {
                TalkMessageDecoratorBase tmdb = chatCacheItem.FirstOrDefault(m => m.LocalMessageId == message.LocalMessageId);
                if (tmdb == null)
                {
                    chatCacheItem.Add(message);
                }
                else
                {
                    tmdb.TimeStamp = message.TimeStamp;
                    tmdb.SendOrSaveStatus = message.SendOrSaveStatus;
                }
            }
            else
            {
                // A message that has a server id is matched by MessageId. This is also how a
                // message confirmed by UpdateTalkMessage is found when the server copy arrives
                // later.
                TalkMessageDecoratorBase tmdb = chatCacheItem.FirstOrDefault(m => m.MessageId == message.MessageId);
                if (tmdb == null)
                {
                    chatCacheItem.Add(message);
                }
                else if (!string.IsNullOrEmpty(tmdb.LocalMessageId) ||
                         (message.SendOrSaveStatus != SendOrSaveStatus.SavingSuccess && message.SendOrSaveStatus != SendOrSaveStatus.Initial))
                {
                    // Removing and reinserting at the same index keeps the message's position in
                    // the conversation.
                    int index = chatCacheItem.IndexOf(tmdb);
                    chatCacheItem.RemoveAt(index);
                    chatCacheItem.Insert(index, message);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// History is loaded from newest to oldest, so each unseen message is inserted at index 0
        /// ahead of what is already there. Matching uses only MessageId.
        /// </summary>
        public static bool AddHistoryTalkMessage(ObservableCollection<TalkMessageDecoratorBase> chatCacheItem, TalkMessageDecoratorBase message)
        {
            if (chatCacheItem == null)
            {
                return false;
            }

            // Once a conversation holds 3000 messages, every further history message is refused,
            // including ones that would only replace an existing item. Live messages through
            // AddTalkMessage are not limited.
            if (chatCacheItem.Count >= 3000)
            {
                return false;
            }

            if (message.Message.Trim() == string.Empty && message is TextMessageDecorator)
            {
                return false;
            }

            // A match is replaced in place under the same rule as in AddTalkMessage; any other
            // duplicate returns false.
            TalkMessageDecoratorBase tmdb = chatCacheItem.FirstOrDefault(m => m.MessageId == message.MessageId);
            if (tmdb == null)
            {
                chatCacheItem.Insert(0, message);
            }
            else if (!string.IsNullOrEmpty(tmdb.LocalMessageId) ||
                     (message.SendOrSaveStatus != SendOrSaveStatus.SavingSuccess && message.SendOrSaveStatus != SendOrSaveStatus.Initial))
            {
                int index = chatCacheItem.IndexOf(tmdb);
                chatCacheItem.RemoveAt(index);
                chatCacheItem.Insert(index, message);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the server's reply to a send. The pending message is found in the target's
        /// private or project conversation by LocalMessageId and updated in place, so it keeps its
        /// place in the conversation.
        /// </summary>
        public static bool UpdateTalkMessage(string userId, SendMessageResult result)
        {
            if (string.IsNullOrEmpty(userId) || result == null || string.IsNullOrEmpty(result.MessageTargetId))
            {
                return false;
            }

            IEnumerable<TalkMessageDecoratorBase> chatCacheItem = GetMessageItems(userId, result.MessageTargetId);
            if (chatCacheItem == null)
            {
                return false;
            }

            TalkMessageDecoratorBase message = chatCacheItem.FirstOrDefault(m => m.LocalMessageId == result.LocalMessageId);
            if (message == null)
            {
                return false;
            }

            // Success needs both a server id and a server timestamp. A reply missing either one
            // marks the message SendingError and leaves its ids unchanged, though the method still
            // returns true.
            if (!string.IsNullOrEmpty(result.ServerMessageId) && result.ServerTimeStamp != null)
            {
                // Once MessageId is set, later live copies of this message are matched by server
                // id. Because LocalMessageId stays set, AddTalkMessage will replace this item with
                // them.
                message.MessageId = result.ServerMessageId;
                message.TimeStamp = result.ServerTimeStamp;
                message.SendOrSaveStatus = SendOrSaveStatus.SendingSuccess;
            }
            else
            {
                message.SendOrSaveStatus = SendOrSaveStatus.SendingError;
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless all four notification collections exist, even though only the one
        /// named by type changes. A type value not listed below also changes nothing.
        /// </summary>
        public static void UpdateNotifications(string userId, ObservableCollection<NotificationDataBindingDecorator> newNotifications, NotificationDataBindingType type)
        {
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (mdci == null || mdci.NotificationDataCache == null || mdci.NotificationDataCache.ActionItems == null || mdci.NotificationDataCache.InformItems == null || mdci.NotificationDataCache.Notifications == null || mdci.NotificationDataCache.WorkSharingItems == null)
            {
                return;
            }

            // ActionItems, InformItems and Notifications are replaced wholesale by assigning the
            // new collection reference.
            if (type == NotificationDataBindingType.ActionItems)
            {
                mdci.NotificationDataCache.ActionItems = newNotifications;
            }
            else if (type == NotificationDataBindingType.InformItems)
            {
                mdci.NotificationDataCache.InformItems = newNotifications;
            }
            else if (type == NotificationDataBindingType.Notifications)
            {
                mdci.NotificationDataCache.Notifications = newNotifications;
            }
            else if (type == NotificationDataBindingType.WorkSharingItems)
            {
                // WorkSharingItems is merged in place. Items missing from the new list are
                // removed, and the i-- makes the loop recheck the index that the next item shifted
                // into.
                for (int i = 0; i < mdci.NotificationDataCache.WorkSharingItems.Count; i++)
                {
                    if (newNotifications.FirstOrDefault(n => n.NotificationId == mdci.NotificationDataCache.WorkSharingItems[i].NotificationId) == null)
                    {
                        mdci.NotificationDataCache.WorkSharingItems.RemoveAt(i);
                        i--;
                    }
                }

                // New items are appended and stamped with the local receipt time in 12-hour form,
                // such as "02:05 PM", while items already present keep their earlier time. For
                // example, existing [A, B] with new [B, C] becomes [B, C], with only C getting a
                // fresh time.
                foreach (NotificationDataBindingDecorator newNotification in newNotifications)
                {
                    if (mdci.NotificationDataCache.WorkSharingItems.FirstOrDefault(n => n.NotificationId == newNotification.NotificationId) == null)
                    {
                        newNotification.ReceivedOn = DateTime.Now.ToString("hh:mm tt");
                        mdci.NotificationDataCache.WorkSharingItems.Add(newNotification);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the target is in the contact cache.
        /// </summary>
        public static bool IsMyFriend(string userId, string targetUserId)
        {
            // A missing cache item or contact cache also gives false, so false does not separate
            // "not a contact" from "contacts not loaded".
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (mdci == null || mdci.ContactCache == null)
            {
                return false;
            }

            ContactDecorator cd = mdci.ContactCache.Get(targetUserId, null);
            if (cd != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the user has no contact cache or the contact is not in it.
        /// </summary>
        public static ContactDecorator GetContactFromCache(string userId, string contactId)
        {
            ContactDecorator contactDecorator = null;
            ContactCache cache = MonkeyDataCacheManager.GetContactCache(userId);
            if (cache != null)
            {
                contactDecorator = cache.Get(contactId, null);
            }

            return contactDecorator;
        }

        /// <summary>
        /// Scans the project cache's Items for the first ProjectId match instead of calling the
        /// cache's Get. Returns null when there is no cache or no match.
        /// </summary>
        public static ProjectDataBindingDecorator GetProjectFromCache(string userId, string projectId)
        {
            ProjectDataBindingDecorator projectDecorator = null;
            ProjectCache cache = MonkeyDataCacheManager.GetProjectCache(userId);
            if (cache != null)
            {
                projectDecorator = cache.Items.FirstOrDefault(p => p.ProjectId == projectId);
            }

            return projectDecorator;
        }

        //获取User的方法中，会去project cache中遍历member，然后找user
        public static object GetUserOrProjectById(string userId, string objectId)
        {
            // Lookup order is: a project with this id, then a member with this user id in any
            // cached project, taking the first project in Items order, then the user cache.
            // Without a project cache the method returns null even if the user cache holds the id.
            MonkeyDataCacheItem mdci = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(userId);
            if (mdci == null || mdci.ProjectCache == null)
            {
                return null;
            }

            ProjectDataBindingDecorator p = mdci.ProjectCache.Get(objectId, null);
            if (p != null)
            {
                return p;
            }

            foreach (ProjectDataBindingDecorator project in mdci.ProjectCache.Items)
            {
                foreach (MembershipDecorator membership in project.Members)
                {
                    if (membership.User != null && membership.User.UserId == objectId)
                    {
                        return membership.User;
                    }
                }
            }

            if (mdci.UsersDataCache != null)
            {
                return mdci.UsersDataCache.Get(objectId, null);
            }

            return null;
        }

        /// <summary>
        /// Falls back to a new placeholder when the id is not cached. The placeholder is not added
        /// to any cache, so each call builds a new object.
        /// </summary>
        public static object GetOrCreateUserOrProjectByChatRecord(string userId, RecentChatRecordDTO record)
        {
            object userOrProject = GetUserOrProjectById(userId, record.Id);
            if (userOrProject != null)
            {
                return userOrProject;
            }

            if (record.Type == ChatType.OneOnOne)
            {
                // Guid.Parse throws FormatException when a OneOnOne record's Id is not a GUID. The
                // placeholder gets the record's name, a default avatar path and a null host id.
                UserDTO sender = new UserDTO()
                {
                    Id = Guid.Parse(record.Id),
                    DisplayName = record.Name,
                    AvatarPath = "../Resources/Header/user_X25.png"
                };

                UserDataBindingDecorator fakeUser = new UserDataBindingDecorator(sender, null);
                return fakeUser;
            }
            else if (record.Type == ChatType.Project)
            {
                // The project placeholder uses the record id as both Id and CompositeId, has empty
                // model and member lists, and is owned by userId.
                ProjectDTO project = new ProjectDTO()
                {
                    Id = record.Id,
                    CompositeId = record.Id,
                    Name = record.Name,
                    Models = new List<RevitDoc>(),
                    Members = new List<A360User>()
                };

                return new ProjectDataBindingDecorator(project, userId);
            }

            return null;
        }

        /// <summary>
        /// Picks the conversation by the runtime type of whatever the id resolves to: a
        /// UserDataBindingDecorator selects the private chat, a ProjectDataBindingDecorator selects
        /// the project chat. The result is null when the id is unresolved, the resolved object is
        /// of another type, or the matching chat cache is missing.
        /// </summary>
        private static IEnumerable<TalkMessageDecoratorBase> GetMessageItems(string userId, string targetId)
        {
            IEnumerable<TalkMessageDecoratorBase> chatCacheItem = null;
            object userOrProject = GetUserOrProjectById(userId, targetId);

            PrivateChatDataCache privateChatDataCache = GetPrivateChatDataCache(userId);
            if (privateChatDataCache != null && userOrProject is UserDataBindingDecorator)
            {
                chatCacheItem = privateChatDataCache.GetPrivateChatCacheItem(targetId);
            }
            else
            {
                ProjectChatDataCache projectChatDataCache = GetProjectChatDataCache(userId);
                if (projectChatDataCache != null && userOrProject is ProjectDataBindingDecorator)
                {
                    chatCacheItem = projectChatDataCache.GetProjectChatCacheItem(targetId);
                }
            }

            return chatCacheItem;
        }
    }
}
