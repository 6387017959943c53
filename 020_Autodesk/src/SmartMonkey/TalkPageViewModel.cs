/*
 * View model for one conversation page: it sends text or file messages, polls the server for new
 * messages, and pages back through older history. Server messages become display entries through
 * TalkMessageDecoratorFactory. Two cursors drive the fetches: LastTime is the newest message
 * already accepted, and HistoryTime is the oldest time reached so far. HistoryTime and
 * IsHistoryViewed are stored in the current user's cached recent-chat entry for TalkTarget, so
 * they persist beyond this instance. CanTalkInPage is recomputed when TalkTarget is set and when
 * the project collection changes. Most members read TalkTarget, so it has to be set before they
 * are called.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Commands;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.ViewModels;
using Microsoft.Practices.Prism.ViewModel;
using SmartMonkey.Common;
using Autodesk.SmartMonkey.Utility;
using System.Runtime.InteropServices;

#endregion

namespace Autodesk.SmartMonkey {
    public class TalkPageViewModel : NotificationObject {
        /// <summary>
        /// The conversation shown on this page; its Id is both the key for cache lookups and the
        /// target of every server request.
        /// </summary>
        private IConversation _talkTarget;
        private bool m_canTalkInThePage = true;
        private bool m_hasMoreHistoryMessage;
        private bool m_hasNewMessage;
        /// <summary>
        /// Send time of the newest message accepted by OnGetLatestMessage; MinValue means nothing
        /// has been received yet, so the first poll is sent with no lower time bound.
        /// </summary>
        private DateTime lastTime = DateTime.MinValue;

        public ReceiveNewMsg ReceiveNewMsgEvent;
        private bool m_IsInputBoxMenuEnabled;
        /// <summary>
        /// MinValue means not yet loaded; the HistoryTime getter fills it lazily on first read.
        /// </summary>
        private DateTime m_historyTime = DateTime.MinValue;

        #region privates methods
        /// <summary>
        /// SaveImageCommand uses CanSaveImage as its guard, so the command is disabled for an empty
        /// path; the subscription keeps CanTalkInPage current while project membership changes.
        /// </summary>
        public TalkPageViewModel() {
            SaveImageCommand =
                new AutoCanExecuteCommandWrapper(
                    new Microsoft.Practices.Prism.Commands.DelegateCommand<string>(SaveImage, CanSaveImage));
            ProjectsCollectionChangedEvent.Instance.Subscribe(OnProjectsCollectionChanged);
        }

        public DateTime LastTime {
            get { return lastTime; }
            set { lastTime = value; }
        }
        /// <summary>
        /// Finds the current user's recent-chat entry whose TargetId matches TalkTarget.Id; returns
        /// null when there is no signed-in user id, no cache, or no matching entry.
        /// </summary>
        private RecentChatDataBinding GetCachedRecentChatHistory()
        {
            string userId = UserService.GetCurrentUserId();
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }

            var cache = MonkeyDataCacheManager.GetChatHistoryCache(userId);
            if (cache == null)
            {
                return null;
            }
            var data = cache.GetChatHistory().FirstOrDefault(t => t.TargetId == TalkTarget.Id);
            return data;
        }

        /// <summary>
        /// The cached value wins once set; otherwise it is taken from the cache entry, falling back
        /// to UtcNow, so a new chat starts paging back from the present.
        /// </summary>
        public DateTime HistoryTime {
            get {
                if (m_historyTime != DateTime.MinValue)
                {
                    return m_historyTime;
                }

                var data = GetCachedRecentChatHistory();

                if (data != null && data.HistoryTime != DateTime.MinValue)
                {
                    m_historyTime = data.HistoryTime;
                }
                else
                {
                    m_historyTime = DateTime.UtcNow;
                }

                return m_historyTime;
            }
            // Accepts a value only on first set or when it is earlier than the current one, so the
            // history cursor only moves backwards; e.g. current 10:00, set 09:50 is kept, set
            // 10:05 is ignored. Accepted values are written through to the cache entry.
            set {
                if (m_historyTime == DateTime.MinValue || m_historyTime > value)
                {
                    m_historyTime = value;
                    var data = GetCachedRecentChatHistory();
                    if (data != null)
                    {
                        data.HistoryTime = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reads false and ignores writes when the conversation has no recent-chat cache entry.
        /// </summary>
        public bool IsHistoryViewed {
            get {
                var data = GetCachedRecentChatHistory();
                return data != null && data.IsHistoryViewed;
            }

            set {
                var data = GetCachedRecentChatHistory();
                if (data != null)
                {
                    data.IsHistoryViewed = value;
                }
            }
        }

        /// <summary>
        /// To clear cached message which is selected currently in message panel .
        /// Using object IconversationTarget store in this PageViewModel for query is faster
        /// </summary>
        public void ClearCachedData() {
            string userId = UserService.GetCurrentUserId();
            if (string.IsNullOrEmpty(userId)) {
                return;
            }

            ChatHistoryCache historyCache = MonkeyDataCacheManager.GetChatHistoryCache(userId);
            if (historyCache == null) {
                return;
            }

            // The cache entry is removed and TalkTarget.Messages is cleared only when an entry
            // exists; otherwise both are left as they are.
            var history = historyCache.GetChatHistory().FirstOrDefault(t => t.TargetId == TalkTarget.Id);
            if (history != null) {
                historyCache.RemoveRecentChat(history);
                TalkTarget.Messages.Clear();
            }
        }

        public IConversation TalkTarget {
            get { return _talkTarget; }
            set {
                // The reference check stops setting the same conversation again from raising
                // notifications or repeating the project lookup.
                if (!ReferenceEquals(value, _talkTarget)) {
                    _talkTarget = value;
                    RaisePropertyChanged(() => TalkTarget);
                    // Only project chats recompute CanTalkInPage: a project missing from the
                    // user's project cache disables input. Other chat types keep the previous
                    // value.
                    if (_talkTarget.ChatType == ChatType.Project) {   
                        //to check the user is in project or not
                        ProjectDataBindingDecorator decor = MonkeyDataCacheManager.GetProjectFromCache(
                            UserService.GetCurrentUserId(), (string)(_talkTarget.Id));
                        CanTalkInPage = decor != null;
                    }
                }
            }
        }

        public string InputText { get; set; }

        public bool CanTalkInPage {
            get { return m_canTalkInThePage; }
            set {
                // Returning early on an unchanged value avoids a redundant PropertyChanged; the
                // other flag setters below follow the same pattern.
                if (m_canTalkInThePage == value) {
                    return;
                }
                m_canTalkInThePage = value;
                RaisePropertyChanged("CanTalkInPage");
            }
        }

        public bool HasMoreHistoryMessage {
            get { return m_hasMoreHistoryMessage; }
            set {
                if (m_hasMoreHistoryMessage != value) {
                    m_hasMoreHistoryMessage = value;
                    RaisePropertyChanged("HasMoreHistoryMessage");
                }
            }
        }

        public bool HasUnreadMessage {
            get { return m_hasNewMessage; }
            set {
                if (m_hasNewMessage != value) {
                    m_hasNewMessage = value;
                    RaisePropertyChanged("HasUnreadMessage");
                }
            }
        }

        public bool IsInputBoxMenuEnabled {
            get {
                return m_IsInputBoxMenuEnabled;
            }
            set {
                if (m_IsInputBoxMenuEnabled == value)
                    return;

                m_IsInputBoxMenuEnabled = value;

                RaisePropertyChanged("IsInputBoxMenuEnabled");
            }
        }
        #endregion

        #region command properties
        public ICommand SaveImageCommand { get; private set; }

        #endregion

        #region private methods
        /// <summary>
        /// Returns null when there is no target or the target cannot build a request; the image and
        /// file flags are merged into the single attachment flag the request takes.
        /// </summary>
        public Message_Send_Response SendTextMessage(string msg, bool containsImage, bool containsFile, FileData files) {
            if (TalkTarget == null) {
                return null;
            }
            var request = TalkTarget.CreateMessageSendRequest(msg, containsImage || containsFile, files); 
                
            if (request == null)
            {
                return null;
            }
            var response = RestfulAPI.SendMessage(request);
              
            return response;
        }

        /// <summary>
        /// send the file , file can be image or Normal file
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="fileName"></param>
        private SendMessageResult SendFile(string msg, string fileName) {
            // For a path ending in "plan.dwg" this gives display name "plan" and extension "dwg",
            // because GetExtension returns ".dwg" and Trim removes the dot.
            string displayName = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName).Trim('.');
            return UIUtility.SendFile(this, fileName, msg, displayName, extension);
        }

        /// <summary>
        /// tempMsgId links the result to the local placeholder message, so the caller can match it
        /// to the server's reply.
        /// </summary>
        public SendMessageResult SendMessage(string msg, string fileName, string tempMsgId) {
            SendMessageResult result = null;

            if (string.IsNullOrEmpty(fileName)) {
                result = new SendMessageResult();
                result.Type = SendMessageType.SendText;
                result.LocalMessageId = tempMsgId;
                result.MessageTargetId = TalkTarget.Id;

                //Try to send the text message
                Message_Send_Response response = SendTextMessage(msg, false, false, null);
                // A null response leaves the server id and timestamp unset, which is how a failed
                // text send shows up in the result.
                if (response != null) {
                    result.ServerMessageId = response.MessageId;
                    result.ServerTimeStamp = response.SendTime;
                }
            } else {
                //Send file
                result = SendFile(msg, fileName);

                // The file path takes its result from UIUtility.SendFile and only adds the local
                // id.
                result.LocalMessageId = tempMsgId;
            }

            return result;
        }

        /// <summary>
        /// Get latest messages from server and update the latest time .
        /// If there is message , latestMessages will be not empaty. otherwise. it will be empaty
        /// </summary>
        /// <param name="msgToBeRemoved"></param>
        /// <param name="latestMessages"></param>
        /// <param name="toUserId"></param>
        /// <returns>True if have new messages , otherwise False</returns>
        public bool GetLatestMessage(List<int> msgToBeRemoved, List<TalkMessageDecoratorBase> latestMessages,
                                     ref string toUserId) {
            
            ChatType chatType = TalkTarget.ChatType;
            toUserId = TalkTarget.Id;

            if (string.IsNullOrEmpty(toUserId))
            {
                    return false;
            }

            // The request starts 90 seconds before LastTime, e.g. LastTime 10:00:00 gives
            // 09:58:30, so entries whose send time lands slightly before a later message are
            // fetched again; OnGetLatestMessage decides which repeats to keep.
            TimeSpan lookBack = new TimeSpan(0, 1, 30);
            DateTime? LastUpTime = null;
            if (lastTime != DateTime.MinValue)
            {
                LastUpTime = lastTime - lookBack;
            }

            // At most 20 messages are fetched per poll.
            Messages_Get_Response response = RestfulAPI.GetMessages(chatType, toUserId, 20, LastUpTime);
            
            //logical judgement

            if (response == null || response.Messages == null || !response.Messages.Any()) {
                return false;
            }

            bool rtnResult = false;

            // Oldest first, so LastTime rises step by step and each later message is checked
            // against the time of the one before it.
            var messages = response.Messages.OrderBy(talkMessage => talkMessage.SendTime);

            foreach (var message in messages) {
                bool tempResult = OnGetLatestMessage(message, msgToBeRemoved, latestMessages);

                // Every message is still processed; the result is true if any one of them produced
                // a new entry.
                if (!rtnResult) {
                    rtnResult = tempResult;
                }
            }

            return rtnResult;
        }

        public List<TalkMessageDecoratorBase> GetHistoryMessages() {
            string targetId = TalkTarget.Id;
            if (string.IsNullOrEmpty(targetId)) {
                return null;
            }

            ChatType chatType = TalkTarget.ChatType;

            // HistoryTime is the upper bound, so each call returns up to 20 messages older than
            // the oldest already loaded.
            Messages_Get_Response response = RestfulAPI.GetMessages(chatType, targetId, 20, null, HistoryTime); // get history from cloud.
            if (response == null || response.Messages == null || !response.Messages.Any()) {
                return null;
            }

            // Newest first, so the list can be added above the messages already shown.
            var messages = response.Messages.OrderByDescending(talkMessage => talkMessage.SendTime);
            var tempHistories = new List<TalkMessageDecoratorBase>();

            foreach (var message in messages) {
                TalkMessageDecoratorBase tempHistory = OnGetHistoryMessage(message);
                if (tempHistory != null) {
                    tempHistories.Add(tempHistory);
                }
            }

            return tempHistories;
        }

        //客戶端收到遠程消息回來調用的接口
        private bool OnGetLatestMessage(Message_Get_Response rmd, List<int> msgToBeRemoved, List<TalkMessageDecoratorBase> latestMessages) {
            // Runs before the filters below, so even a skipped message can move the history cursor
            // back.
            SetHistoryTime(rmd);

            //新消息
            if (rmd.SendTime.CompareTo(LastTime) > 0) {
                //文件信息为空时候，直接退出
                if (rmd.ContainsFile && rmd.Files == null) {
                    return false;
                }

                //就是現在用戶
                var userService = UserService.GetInstance();
                var profile = userService.Profile;
                Sender remoteSender = rmd.FromUser;
                if (profile == null || remoteSender == null) {
                    return false;
                }

                //add new received message
                var messageDecorator = TalkMessageDecoratorFactory.CreateMessageFromServerResponse(rmd);

                //如果记录本人发送出去但是没有收到服务器确认的信息，记录在移除列表里面
                if (profile.Id.ToString() == remoteSender.Id) { //本人发送过去的消息
                    // Scans from the end to find the most recent entry sent by this user. That
                    // index goes to the removal list so the caller can replace the local
                    // placeholder with the server copy; at most one index is added per message.
                    for (int i = TalkTarget.Messages.Count - 1; i >= 0; --i) {
                        TalkMessageDecoratorBase message = TalkTarget.Messages[i];
                        if (message.FromUserId == UserService.GetCurrentUserId()) { // sent by local
                            msgToBeRemoved.Add(i);
                            break;
                        }
                    }
                }
                latestMessages.Add(messageDecorator);

                // Advancing LastTime here makes later polls treat this message as already seen.
                LastTime = rmd.SendTime;
                return true;
            }
            //兩種情況, 一種是 Ready 沒改檔名, 一種是 uploading 有改檔名 (然後發現兩種情況判斷條件都一樣)
            //如果上傳檔案沒有修改檔案名，上傳完成的文件信息時間會出現比上一條信息的時間早一毫秒左右
            if (rmd.ContainsFile && rmd.Files != null) {
                // A file message older than LastTime is added again only while its first file is
                // not yet in the local image cache; once the file exists locally, repeats are
                // dropped.
                if (isHavingReceivedFile(rmd)) {
                    return false;
                }

                TalkMessageDecoratorBase messageDecorator = TalkMessageDecoratorFactory.CreateMessageFromServerResponse(rmd);
                latestMessages.Add(messageDecorator);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the same rejections as the live path (missing file data, no profile or sender)
        /// but ignores LastTime, because history is older by design.
        /// </summary>
        private TalkMessageDecoratorBase OnGetHistoryMessage(Message_Get_Response message) {
            if (message.ContainsFile && message.Files == null) { //文件信息为空时候，直接退出
                return null;
            }

            var userService = UserService.GetInstance();
            var profile = userService.Profile; //就是現在用戶
            Sender sender = message.FromUser;

            if (profile == null || sender == null) {
                return null;
            }

            TalkMessageDecoratorBase messageDecorator = TalkMessageDecoratorFactory.CreateMessageFromServerResponse(message);

            SetHistoryTime(message);

            return messageDecorator;
        }

        //每次收到一条信息之後存儲一下時間戳 (存進 chatCache)
        private void SetHistoryTime(Message_Get_Response message) {
            // Keeps the earlier of the two times; e.g. HistoryTime 10:00 and a message at 09:40
            // gives 09:40, while a message at 10:10 leaves it at 10:00.
            HistoryTime = HistoryTime.CompareTo(message.SendTime) > 0 ? message.SendTime : HistoryTime;
        }

        public void OnSelectionOrClipboardChanged(bool IsSelectionEmpty)
        {
            bool isClipboardEmpty = true;
            try
            {
                // The clipboard counts as empty only when it holds no image and no non-empty text.
                isClipboardEmpty = !Clipboard.ContainsImage() && (!Clipboard.ContainsText() || Clipboard.GetText().Length <= 0);
            }
            //This exception may happen when paste some image or file 
            catch (COMException)
            {
                //when this exception, there is no useful data in clipboard.
                Clipboard.Clear();
            }

            // The input box menu stays enabled while there is something to copy (a selection) or
            // something to paste (clipboard content).
            IsInputBoxMenuEnabled = !IsSelectionEmpty || !isClipboardEmpty;
        }

        /// <summary>
        /// 判斷服務器返回的第一個文件是否已經存在於本地緩存
        /// </summary>
        /// <param name="rmd"></param>
        /// <returns></returns>
        private bool isHavingReceivedFile(Message_Get_Response rmd) {
            //文件不爲空
            if (rmd.Files == null || rmd.Files.Count() < 1) {
                return false;
            }

            // Only the first file is checked, using the same FileId-and-extension cache path that
            // the factory uses for images.
            var fileInfo = rmd.Files.ToList()[0];
            string cacheFilePath = FileUtilities.ConvertFileIdToImgPath(fileInfo.FileId, fileInfo.FileExt);
            if (File.Exists(cacheFilePath))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region commands
        /// <summary>
        /// Determines whether the specified imagePath is able to save.
        /// </summary>
        /// <param name="imagePath">The image path.</param>
        /// <returns></returns>
        private bool CanSaveImage(string imagePath) {
            // Keeps SaveImageCommand disabled for a null or empty path.
            return !string.IsNullOrEmpty(imagePath);
        }


        /// <summary>
        /// Saves the image.
        /// </summary>
        /// <param name="imagePath">The image path.</param>
        private void SaveImage(string imagePath) {
            try {
                if (string.IsNullOrEmpty(imagePath)) {
                    return;
                }

                // An empty result means the dialog was cancelled, and nothing is written;
                // exceptions from the dialog or the copy are logged, not rethrown.
                string saveAsFilename = UIUtility.ShowSaveFileDialog(Path.GetFileName(imagePath));
                if (string.IsNullOrEmpty(saveAsFilename)) {
                    return;
                }

                FileUtilities.SaveLocalFile(imagePath, saveAsFilename);
            }
            catch (Exception ex) {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        private bool CanHighlightElement(string imagePath) {
            if (string.IsNullOrEmpty(imagePath)) {
                return false;
            }

            return ServiceFactory.CreateAddonService().ProductName == "REVIT";
        }

        #endregion

        #region event handlers

        /// <summary>
        /// called when the projects of profile collection has been changed. 
        /// In this time, if we working for some project conversation and user removed from the conversation ,
        /// this function will update the whole user interface of message panel
        /// </summary>
        /// <param name="arg"></param>
        private void OnProjectsCollectionChanged(ProjectsCollectionChangedEventArgs arg) {
            try {
                // With no project list or no conversation there is nothing to compare, so
                // CanTalkInPage is left unchanged.
                if (arg.ProjectIds == null || TalkTarget == null) {
                    return;
                }

                if (TalkTarget.ChatType == ChatType.OneOnOne) {
                    return;
                }

                // A project chat stays open only if its Id is still in the updated project list;
                // any other non-one-on-one chat type is disabled.
                if (TalkTarget.ChatType == ChatType.Project) {
                    if (arg.ProjectIds.Contains(TalkTarget.Id)) {
                        CanTalkInPage = true;
                    } else {
                        CanTalkInPage = false;
                    }
                } else {
                    CanTalkInPage = false;
                }
            } catch (Exception ex) {
                LogUtilities.LogWarn(this, ex.Message, ex);
            }
        }

        public delegate void ReceiveNewMsg(object sender, ReceiveNewMsgArgs ev);

        #endregion
    }
}
