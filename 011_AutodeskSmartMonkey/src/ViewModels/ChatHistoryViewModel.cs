/*
 * Keeps the signed-in user's list of recent chat contacts, fed by the sign-in, sign-out,
 * new-message and project-list events subscribed in the constructor. On sign-in, UpdateChatHistory
 * fetches up to 20 records from the REST API on a background task. It then merges them through
 * RecordRecentChat on the captured synchronization context and appends entries found only in the
 * per-user chat history cache. New messages pass through the same merge, which moves a contact to
 * the end of the list when it is newer and caches contacts it has not seen before. m_bInitialized
 * stops a second load until the next sign-in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using API = Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Commands;
using Autodesk.SmartMonkey.DBAPI;
using DB = Autodesk.SmartMonkey.DB;
using LocalRes = Autodesk.SmartMonkey.Resources.Resources;
using SMResource = Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Utility;
using SMCommon = global::SmartMonkey.Common;
using Autodesk.SmartMonkey.Service.Interface;

namespace Autodesk.SmartMonkey.ViewModels
{
    public class ChatHistoryViewModel : NotificationObject
    {
        #region Private members
        /// <summary>
        /// True means no server load should start. It begins true, so UpdateChatHistory does
        /// nothing until OnSignIn sets it false; it becomes true again once a load is scheduled,
        /// and on sign-out.
        /// </summary>
        private bool m_bInitialized = true;
        
        private ObservableCollection<RecentChatDataBinding> m_recentChatContacts =
            new ObservableCollection<RecentChatDataBinding>();
        #endregion

        #region Public members
        /// <summary>
        /// Always returns the same collection instance, because sign-out clears it in place instead
        /// of replacing it, so existing bindings stay attached.
        /// </summary>
        public ObservableCollection<RecentChatDataBinding> RecentChatContacts
        {
            get
            {
                return m_recentChatContacts;
            }
        }

        private bool _isLoading = false;
        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    RaisePropertyChanged(() => IsLoading);
                }
            }
        }

        /// <summary>
        /// The command parameter is the selected RecentChatDataBinding. OnProjectListUpdated
        /// re-raises its CanExecute, because CanChat depends on project membership.
        /// </summary>
        public AutoCanExecuteCommandWrapper ChatCommand
        {
            get;
            private set;
        }
        #endregion

     
        public ChatHistoryViewModel()
        {
            ChatCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand<RecentChatDataBinding>(Chat, CanChat));

            m_recentChatContacts = new ObservableCollection<RecentChatDataBinding>();
            
            NewMessageEvent.Instance.Subscribe((arg) =>
            {
                OnNewMessage(arg);
            });

            SignInEvent.Instance.Subscribe((arg) =>
            {
                OnSignIn(arg);
            });

            SignOutEvent.Instance.Subscribe((arg) =>
            {
                OnSignOut(arg);
            });

            ProjectListUpdatedEvent.Instance.Subscribe((arg) =>
            {
                OnProjectListUpdated(arg);
            });
        }

        #region Event handlers

        /// <summary>
        /// Merges one record into the list, matching the record's Id against each entry's TargetId.
        /// For example, an entry with Time 10:00 and a record with LastTime 10:05 gets Time 10:05
        /// and moves to the end. A record with LastTime 09:00 or null leaves the entry untouched.
        /// An unknown Id is converted, appended and cached.
        /// </summary>
        private void RecordRecentChat(RecentChatRecordDTO newRecord)
        {
            // Records whose Id is the current user's own id are ignored.
            if (newRecord.Id == UserService.GetCurrentUserId())
            {
                return;
            }

            var existingRecord = m_recentChatContacts.FirstOrDefault(r => r.TargetId == newRecord.Id);
            if (existingRecord != null)
            {
                // This is a lifted comparison on DateTime?, so a null LastTime gives false and the
                // existing entry is left as it is.
                if (newRecord.LastTime > existingRecord.Time)
                {
                    // Record found, no need to add
                    if (newRecord.LastTime != null)
                    {
                        existingRecord.Time = newRecord.LastTime.Value;
                    }

                    // Move to the last item
                    m_recentChatContacts.Remove(existingRecord);
                    m_recentChatContacts.Add(existingRecord);
                }
            }
            else
            {
                // Convert to binding
                RecentChatDataBinding binding = DB.MonkeyDataCacheManager.RecentChatRecordDTOToDataBinding(newRecord, UserService.GetCurrentUserId());
                // A null result means the conversion produced nothing usable, so the record is
                // neither shown nor cached.
                if (binding != null)
                {
                    m_recentChatContacts.Add(binding);

                    // Only newly added contacts are written to the cache here; time updates to
                    // existing entries are not.
                    AddToCache(binding);
                }

            }
        }

        /// <summary>
        /// Opens a conversation by publishing ChatEvent. It prefers the user or project held in the
        /// current user's cache and otherwise falls back to the user details stored on the record.
        /// A project record with no cached project opens nothing.
        /// </summary>
        private void Chat(RecentChatDataBinding record)
        {
            if (record == null)
            {
                return;
            }

            object conversationTarget = DB.MonkeyDataCacheManager.GetUserOrProjectById(UserService.GetCurrentUserId(), record.TargetId);
            if (conversationTarget != null)
            {
                ChatEvent.Instance.Publish(new ChatEventArgs() { Conversation = ConversationFactory.CreateConversation(conversationTarget) });
            }
            else
            {
                // We cache the user info in record, 
                // so we can open a conversation window directly without cache data(ex. project data, all user)
                //  A typical scenairo : Get rencent chat from server when sign-in, but not all projects are synchonized. 
                if (record is RecentChatUserDataBindingDecorator)
                {
                    var recentChatUser = record as RecentChatUserDataBindingDecorator;

                    UserDTO member = new UserDTO();
                    // Guid.Parse throws if the stored UserId is not a valid GUID, and nothing in
                    // this method catches it.
                    member.Id = Guid.Parse(recentChatUser.UserInfo.UserId);
                    member.DisplayName = recentChatUser.UserInfo.UserName;
                    member.AvatarPath = recentChatUser.UserInfo.AvatarPath;

                    UserDataBindingDecorator user = new UserDataBindingDecorator(member, null);
                    ChatEvent.Instance.Publish(new ChatEventArgs() { Conversation = ConversationFactory.CreateConversation(user) });
                }
              
            }

           
        }

        /// <summary>
        /// User records are always chattable. Project records are chattable only when the project
        /// is cached and the current user is in its Members. Any other record type is allowed.
        /// </summary>
        private bool CanChat(RecentChatDataBinding record)
        {
            if (record == null)
            {
                return false;
            }

            if (record is RecentChatUserDataBindingDecorator)
            {
                return true;
            }

            if (record is RecentChatProjectDataBindingDecorator)
            {
                object member = DB.MonkeyDataCacheManager.GetUserOrProjectById(UserService.GetCurrentUserId(), record.TargetId);
                if (member == null)
                {
                    return false;
                }

                var projectBinding = member as ProjectDataBindingDecorator;
                if (projectBinding == null || projectBinding.Members == null)
                {
                    return false;
                }

                var myMembership = projectBinding.Members.FirstOrDefault(m => m.User.UserId == UserService.GetCurrentUserId());
                if (myMembership == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a new message into a RecentChatRecordDTO, the same shape the server returns, so
        /// RecordRecentChat treats both sources alike.
        /// </summary>
        private void OnNewMessage(NewMessageEventArgs arg)
        {
            if (arg == null || arg.Conversation == null)
            {
                return;
            }

            DateTime? lastTime;
            // The time comes from the last message's TimeStamp when it has a value; an empty
            // message list or a missing timestamp falls back to the current UTC time.
            if (arg.Conversation.Messages.Count >= 1
                && arg.Conversation.Messages[arg.Conversation.Messages.Count - 1].TimeStamp.HasValue)
            {
                lastTime = arg.Conversation.Messages[arg.Conversation.Messages.Count - 1].TimeStamp;
            }
            else
            {
                lastTime = DateTime.UtcNow;
            }

            RecentChatRecordDTO newRecord = new RecentChatRecordDTO()
            {
                Type = arg.Conversation.ChatType,
                Id = arg.Conversation.Id,
                Name = arg.Conversation.DisplayName,
                LastTime = lastTime
            };

            RecordRecentChat(newRecord);
        }

        private void OnSignIn(SignInEventArgs arg)
        {
            // Clearing the flag before the call is what allows UpdateChatHistory to run the load.
            m_bInitialized = false;
            UpdateChatHistory();
        }

        private void OnSignOut(SignOutEventArgs arg)
        {
            // Blocks any load until the next sign-in and empties the list in place.
            m_bInitialized = true;
            m_recentChatContacts.Clear();
        }

        /// <summary>
        /// For removed projects, matching project records have their member lists cleared, which
        /// makes CanChat return false for them. For added projects, every project record, not just
        /// the new ones, is refreshed with the name and members of the cached project. Member list
        /// changes go through DBProxy.Invoke.
        /// </summary>
        private void OnProjectListUpdated(ProjectListUpdatedEventArgs arg)
        {
            if (arg.RemovedProjects.Count > 0)
            {
                // Since this even is fired when both join/leave projects, we make sure the removed projects is existing.
                foreach (var chatRecord in m_recentChatContacts)
                {
                    RecentChatProjectDataBindingDecorator rcpd = chatRecord as RecentChatProjectDataBindingDecorator;
                    if (rcpd != null && arg.RemovedProjects.Exists((string id) => id == rcpd.Project.ProjectId))
                    {
                        SmartMonkeyDB.Interface.DBProxyHelper.DBProxy.Invoke(()=>
                        {
                            rcpd.Project.Members.Clear();
                        });
                        
                    }
                }
            }

            if (arg.NewAddedProjects.Count > 0)
            {
                foreach (var chatRecord in m_recentChatContacts)
                {
                    RecentChatProjectDataBindingDecorator rcpd = chatRecord as RecentChatProjectDataBindingDecorator;
                    if (rcpd != null)
                    {
                        ProjectDataBindingDecorator addedProject = DB.MonkeyDataCacheManager.GetProjectFromCache(UserService.GetCurrentUserId(),
                            rcpd.Project.ProjectId);

                        if (addedProject != null)
                        {
                            // Update the cached ProjectDataBinding
                            rcpd.Project.ProjectName = addedProject.ProjectName;
                            SmartMonkeyDB.Interface.DBProxyHelper.DBProxy.Invoke(() =>
                            {
                                rcpd.Project.Members = addedProject.Members;
                            });
                           
                        }
                    }
                }
            }

            // Members may have changed above, so bound controls must query CanChat again.
            this.ChatCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Runs only when m_bInitialized is false, that is, once after each sign-in. The
        /// continuation uses TaskScheduler.FromCurrentSynchronizationContext, so this must be
        /// called on a thread that has a synchronization context, such as the UI thread; otherwise
        /// that call throws and the catch below resets IsLoading.
        /// </summary>
        public void UpdateChatHistory()
        {
            if (!m_bInitialized)
            {
                try
                {
                    this.IsLoading = true;

                    // This captured local is written by the background task and read by the
                    // continuation, which starts only after the task has finished.
                    IEnumerable<RecentChatRecordDTO> records = null;

                    Task.Factory.StartNew(() =>
                    {
                        // Top 20 records
                        records = RestfulAPI.GetRecentChatRecords(20);
                    }, TaskCreationOptions.PreferFairness).
                        ContinueWith((t)=>
                        {
                            // A null result, including one left by a failed fetch (the
                            // continuation runs however the task ends), ends loading without
                            // reading the cache.
                            if (records == null)
                            {
                                this.IsLoading = false;
                                return;
                            }

                            foreach (var item in records)
                            {
                                RecordRecentChat(item);
                            }

                            // Load cached history if we got something
                            LoadFromCache();
                            this.IsLoading = false;
                        }, TaskScheduler.FromCurrentSynchronizationContext());

                    // This is set as soon as the work is scheduled, not when it completes, so
                    // repeated calls during a load do not start a second fetch.
                    m_bInitialized = true;
                }
                catch (Exception e)
                {
                    // This catch sees only exceptions raised while scheduling. Failures inside the
                    // background task do not reach it.
                    LogUtilities.LogWarn(this, e.ToString(), e);
                    this.IsLoading = false;
                }
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Does nothing when there is no current user id or no chat history cache for that user.
        /// </summary>
        private void AddToCache(RecentChatDataBinding chatRecord)
        {
            string userId = UserService.GetCurrentUserId();
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            DB.ChatHistoryCache cache = DB.MonkeyDataCacheManager.GetChatHistoryCache(userId);
            if (cache == null)
            {
                return;
            }

            cache.AddRecentChat(chatRecord);
        }

        /// <summary>
        /// Appends each cached entry whose TargetId is not already in the list, in cache order.
        /// Entries already present keep their values and positions.
        /// </summary>
        private void LoadFromCache()
        {
            string userId = UserService.GetCurrentUserId();
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            DB.ChatHistoryCache cache = DB.MonkeyDataCacheManager.GetChatHistoryCache(userId);
            if (cache == null)
            {
                return;
            }

            ObservableCollection<RecentChatDataBinding> chatHistory = cache.GetChatHistory();
            if (chatHistory == null || !chatHistory.Any())
            {
                return;
            }

            foreach (var item in chatHistory)
            {
                RecentChatDataBinding chatRecord = item;
                var tmp = m_recentChatContacts.FirstOrDefault(r => r.TargetId == chatRecord.TargetId);
                if (tmp == null)
                {
                    // Only add history since the information from server is more accurate and come later.
                    m_recentChatContacts.Add(chatRecord);
                }
            }
        }
        #endregion
    }
}
