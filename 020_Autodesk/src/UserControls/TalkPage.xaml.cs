/*
 * Drives a chat conversation panel: it shows the current conversation's messages, polls for new
 * ones, and sends typed text, pasted or captured images and files. It also opens, saves, resends
 * or re-downloads attachments. A System.Timers timer calls GetLatestMessagesTimer_Tick on a pool
 * thread; that tick and SetTalkObject both fetch through GetLatestMessagesImpl, which reads off
 * the UI thread and adds results through the Dispatcher. Each send first shows a local placeholder
 * through ShowLatestMessages, then runs Talker.SendMessage through delegate BeginInvoke and hands
 * the result to the data cache. State shared across these paths (TempFileName for the pending
 * image, OnSaveFilesComplete for the download callback, flags that keep polls and history loads
 * from overlapping) ties them together, and until SetTalkObject or the Talker setter supplies a
 * view model, polling and sending return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Remoting.Messaging;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.ScreenCapture;
using Autodesk.SmartMonkey;
using System.Timers;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Service.Impl;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.ViewModels;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for TalkPage.xaml
    /// </summary>
    public partial class TalkPage : UserControl
    {
        /// <summary>
        /// Passed unchanged to the screen capture's Start call in OnCaptureScreen; nothing else in
        /// this class reads it.
        /// </summary>
        private const int MONITOR_WARNING_PIXEL = 3000;
        /// <summary>
        /// Backing field for Talker; it stays null until a view model is assigned, even though the
        /// constructor sets DataContext to a fresh one.
        /// </summary>
        private TalkPageViewModel m_talker;
        /// <summary>
        /// The conversation that received messages are added to; it is refreshed from
        /// Talker.TalkTarget before each poll, send and file send, so it follows whichever
        /// conversation Talker currently holds.
        /// </summary>
        private IConversation m_target;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Set true after a chat box send and back to false at the end of each latest-message
        /// fetch.
        /// </summary>
        private bool m_messagePosted = false;
        /// <summary>
        /// Refreshed on the UI thread at every timer tick; while it is true the tick skips
        /// fetching.
        /// </summary>
        private bool m_bWillShowFloatingNotificationPanel;

        /// <summary>
        /// Path of the image currently pasted, captured or inserted into the input box; the next
        /// chat box send attaches it and then clears it.
        /// </summary>
        private string m_fileName = null;
        /// <summary>
        /// Pixel margin used by OnScrollChanged: when the view is within this distance of the
        /// bottom it snaps all the way down.
        /// </summary>
        private static readonly int MessageHeight = 60;

        /// <summary>
        /// Starts as a zero Size and is only read, as the size argument to the screen capture's
        /// Start call.
        /// </summary>
        private System.Nullable<Size> _lastSize = new Size();

        private CaputreAPI _screenCapture = new CaputreAPI();

        /// <summary>
        /// 0 means no poll is running and 1 means one is; GetLatestMessagesTimer_Tick flips it with
        /// Interlocked so overlapping timer ticks skip instead of fetching twice.
        /// </summary>
        private int m_isGettingLatest = 0;

        /// <summary>
        /// True while SetTalkObject's first load is running, which makes timer ticks return early
        /// so they don't fetch the same messages at the same time.
        /// </summary>
        private bool m_settingTalkerLock = false;

        /// <summary>
        /// Callback that SynchornizeSaveFileToLocal hands to BeginInvoke; OpenFile sets it to
        /// GoToOpenFile and OnSaveFile sets it to null, so it must be assigned before each download
        /// starts.
        /// </summary>
        private AsyncCallback OnSaveFilesComplete;

        /// <summary>
        /// Guards ScrollToViewHistoryMessage so that a second wheel event doesn't start another
        /// history load while one is still running; volatile because the background task clears it.
        /// </summary>
        private volatile bool IsGettingHistoryMessage;

        /// <summary>
        /// Wires keyboard, paste and screen capture handling to the input box edtMsg, subscribes to
        /// focus, panel and sign-out events, and starts polling at once; ticks do nothing until
        /// Talker is set.
        /// </summary>
        public TalkPage()
        {
            InitializeComponent();

            Loaded += TalkPage_Loaded;

            DataContext = new TalkPageViewModel();

            edtMsg.PreviewKeyDown += new KeyEventHandler(OnMessageInputKeyDown);
            edtMsg.KeyUp += OnMessageInputKeyUp;
            // An instance binding for Paste routes Ctrl+V and menu pastes on edtMsg through
            // OnPaste, so images and plain text are handled here rather than by the box's default
            // paste.
            CommandBinding cb = new CommandBinding(ApplicationCommands.Paste, OnPaste);
            edtMsg.CommandBindings.Add(cb);

            ScreenCaputre.OnScreenCaputred += new EventHandler<OnScreenCaputredEventArgs>(OnScreenCaputred);

            // The copy, paste and cut menu items carry the input box in Tag so their commands act
            // on edtMsg.
            copyMenu.Tag = edtMsg;
            pasteMenu.Tag = edtMsg;
            cutMenu.Tag = edtMsg;

            ChatEvent.Instance.Subscribe(OnGetFocus);
            ActivePanelChangedEvent.Instance.Subscribe(OnActivePanelChanged);
            SignOutEvent.Instance.Subscribe(OnSignOut);

            // Polling starts here; SetTalkObject and OnActivePanelChanged call the same method
            // again, which only builds a timer when the field is null.
            StartGetMessageTimer();
        }

        /// <summary>
        /// Assigning a different view model also makes it the DataContext; assigning the same
        /// reference again does nothing.
        /// </summary>
        public TalkPageViewModel Talker
        {
            get
            {
                return m_talker;
            }
            set
            {
                if (m_talker != value)
                {
                    DataContext = m_talker = value;
                }
            }
        }

        private CaputreAPI ScreenCaputre
        {
            get
            {
                return _screenCapture;
            }
        }

        private System.Nullable<Size> LastSize
        {
            get
            {
                return _lastSize;
            }
        }

        /// <summary>
        /// Holds the image path that belongs to the current contents of the input box;
        /// OnMessageInputKeyUp clears it when the image is deleted from the box.
        /// </summary>
        private string TempFileName
        {
            get
            {
                return m_fileName;
            }
            set
            {
                m_fileName = value;
            }
        }

        private bool MessagePosted
        {
            get
            {
                return m_messagePosted;
            }
            set
            {
                m_messagePosted = value;
            }
        }

        /// <summary>
        /// Switches the panel to a conversation: it clears the input box, points Talker and
        /// m_target at the new view model, then loads its latest messages on a background task with
        /// timer polling held off, and scrolls to the bottom once the load ends. A null talker only
        /// clears the box and leaves the current conversation in place.
        /// </summary>
        public void SetTalkObject(TalkPageViewModel talker)
        {
            edtMsg.Document.Blocks.Clear();
            if (talker == null)
            {
                return;
            }

            // keep the timer from getting latest messages while the talker is being set
            m_settingTalkerLock = true;
            // Rebuilds the timer if sign-out removed it; an existing timer keeps running and is
            // held off by the lock flag.
            StartGetMessageTimer();

            Talker = talker;

            m_target = talker.TalkTarget;

            Task.Factory.StartNew(() =>
            {
                // Passing true marks this as a first load, so the unread count is reset and the
                // user's own messages are added as well.
                GetLatestMessagesImpl(true);
                // Cleared on the background task after the fetch, so polling resumes only when the
                // first load has finished.
                m_settingTalkerLock = false;
            }).ContinueWith((t) =>
            {
                // The continuation runs off the UI thread, so scrolling has to go through the
                // Dispatcher.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ScrollToBottom();
                }));
            });
        }

        /// <summary>
        /// Receives a finished screen capture, places the image on the clipboard and pastes it into
        /// the input box. If the box already holds an image, the helper reports AlreadyHasImage and
        /// TempFileName keeps pointing at the earlier image; otherwise it records the helper's temp
        /// file so the next send attaches the capture.
        /// </summary>
        public void OnScreenCaputred(Object sender, OnScreenCaputredEventArgs args)
        {
            try
            {
                if (args == null)
                {
                    return;
                }
                Clipboard.Clear();
                Clipboard.SetImage(args.Image);
                SmartMonkey.Utilities.ChatBoxHelper.PasteResult pr = SmartMonkey.Utilities.ChatBoxHelper.OnPaste(edtMsg, args.Image);
                if (pr.PasteRes == SmartMonkey.Utilities.ChatBoxHelper.PasteResultEnum.AlreadyHasImage)
                    return;

                TempFileName = pr.TempFilePath;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates and starts the polling timer only when none exists, so repeated calls don't
        /// stack timers.
        /// </summary>
        private void StartGetMessageTimer()
        {
            if(_timer == null)
            {
                // The interval is read only when the timer is created. A change in push setting
                // applies after sign-out clears the timer and a conversation or the message panel
                // starts it again.
                _timer = new System.Timers.Timer(CommonUtilities.GetPoolingTime(PoolingTimeType.NewMessage, MessagingBroker.IsPushNotificationEnabled()));
                // System.Timers raises Elapsed on a thread pool thread, so
                // GetLatestMessagesTimer_Tick has to marshal every UI access through the
                // Dispatcher.
                _timer.Elapsed += new ElapsedEventHandler(GetLatestMessagesTimer_Tick);
                _timer.Start();
            }
        }
        
        private void OnSignOut(SignOutEventArgs arg)
        {
            if (_timer != null)
            {
                // Nulling the timer lets StartGetMessageTimer build a new one when a conversation
                // is set or the message panel becomes active again.
                _timer.Stop(); 
                _timer = null;
            }
        }

        /// <summary>
        /// Restarts polling and reloads the current conversation when the message panel becomes
        /// active. The name must match a PanelType member, because Enum.Parse throws on any other
        /// non-empty string.
        /// </summary>
        private void OnActivePanelChanged(ActivePanelChangedEventArgs arg)
        {
            string activePanel = arg.ActivePanel;
            if (string.IsNullOrEmpty(activePanel))
            {
                return;
            }

            PanelType panel = (PanelType)Enum.Parse(typeof(PanelType), activePanel);
            if (panel == PanelType.MessagePanel && m_talker != null && m_talker.TalkTarget != null)
            {
                StartGetMessageTimer();

                // Reloading through SetTalkObject clears the input box and refetches with
                // firstTimeLoad set, so the unread count of this conversation is reset again.
                SetTalkObject(m_talker);
            }
        }

        private void TalkPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FocusForInput();
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message, ex);
            }
        }

        // if the talk page is activated, get focus
        private void OnGetFocus(ChatEventArgs arg)
        {
            try
            {
                // Object.Equals compares the event's conversation with m_target, so only the page
                // that shows that conversation takes focus.
                if (arg.ShouldActivateTalkPage && Equals(arg.Conversation, m_target))
                {
                    FocusForInput();
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.Message, ex);
            }
        }

        /// <summary>
        /// Moves keyboard focus to the input box, but only when the box can take focus and doesn't
        /// already have it.
        /// </summary>
        private void FocusForInput()
        {
            if (edtMsg.Focusable)
            {
                if (!edtMsg.IsFocused)
                    edtMsg.Focus();
            }
        }

        /// <summary>
        /// Handles Paste on the input box. An image is converted to Bgr32 and inserted through the
        /// helper, whose temp file becomes the image sent with the next message. Text replaces the
        /// selection as plain text inserted at the caret, so clipboard formatting is dropped. Other
        /// clipboard formats leave e.Handled unset.
        /// </summary>
        private void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            if (Clipboard.ContainsImage())
            {
                FormatConvertedBitmap cb = new FormatConvertedBitmap(Clipboard.GetImage(), PixelFormats.Bgr32, null, 0);
                SmartMonkey.Utilities.ChatBoxHelper.PasteResult pr = SmartMonkey.Utilities.ChatBoxHelper.OnPaste(edtMsg, cb);
                // When the box already has an image the method returns before setting e.Handled,
                // and TempFileName keeps the earlier path.
                if (pr.PasteRes == SmartMonkey.Utilities.ChatBoxHelper.PasteResultEnum.AlreadyHasImage)
                    return;

                TempFileName = pr.TempFilePath;
                e.Handled = true;
                return;
            }
            else if (Clipboard.ContainsText())
            {
                // Emptying the selection first makes the paste replace selected text instead of
                // inserting beside it.
                edtMsg.Selection.Text = string.Empty;
                edtMsg.CaretPosition.InsertTextInRun(Clipboard.GetText());

                e.Handled = true;
            }
        }

        /// <summary>
        /// Polling step run by the timer on a pool thread. With push notifications on, it fetches
        /// only when the CHAT flag has been raised, and it turns the flag off first so one
        /// notification causes one fetch. It then skips the fetch when another tick is still
        /// running, no conversation is set, SetTalkObject is loading, or the floating notification
        /// panel would show.
        /// </summary>
        private void GetLatestMessagesTimer_Tick(Object sender, ElapsedEventArgs e)
        {
            if (MessagingBroker.IsPushNotificationEnabled())
            {
                if (MessagingBroker.IsFlagOn(MessageType.CHAT))
                {
                    MessagingBroker.TurnOffFlag(MessageType.CHAT);
                }
                else
                {
                    return;
                }
            }

            // WillShowNotificationPanel is given the control, so it runs on the UI thread; Invoke
            // blocks this pool thread until the flag is stored.
            this.Dispatcher.Invoke((Action)delegate ()
            {
                m_bWillShowFloatingNotificationPanel = UIUtility.WillShowNotificationPanel(this);
            }, null);
            // Atomically changes 0 to 1 and returns the old value; an old value of 1 means another
            // tick holds the guard. For example, a tick that starts while a slow fetch is still
            // running sees 1 and returns without fetching.
            int origin = Interlocked.CompareExchange(ref m_isGettingLatest, 1, 0);
            if (origin == 1)
            {
                return;
            }

            try
            {
                if (Talker == null || m_settingTalkerLock || m_bWillShowFloatingNotificationPanel)
                {
                    return;
                }

                m_target = Talker.TalkTarget;
                GetLatestMessagesImpl(false);
            }
            finally
            {
                // Resets the guard to 0 even when the fetch throws, so later ticks can run again.
                Interlocked.CompareExchange(ref m_isGettingLatest, 0, 1);
            }
        }

        /// <summary>
        /// Fetches the newest messages through Talker on the calling thread, then adds them to
        /// m_target on the UI thread. On a first load it zeroes the cached unread count for this
        /// conversation and adds every message; on a poll it adds only messages from other users,
        /// because the user's own sends already appear as placeholders from ShowLatestMessages.
        /// </summary>
        private void GetLatestMessagesImpl(bool firstTimeLoad)
        {
            List<int> uIds = new List<int>();
            List<TalkMessageDecoratorBase> latestMessages = new List<TalkMessageDecoratorBase>();
            string toUserId = string.Empty;
            // GetLatestMessage fills the two lists and sets toUserId, which is then passed into
            // each AddTalkMessage call.
            Talker.GetLatestMessage(uIds, latestMessages, ref toUserId);

            this.Dispatcher.Invoke((Action)delegate ()
            {
                try
                {
                    if (firstTimeLoad)
                    {
                        MonkeyDataCacheManager.GetUnreadMessageCache(UserService.GetCurrentUserId())[Talker.TalkTarget.Id] = 0;
                    }

                    bool hasNewMessageBeenAdded = false;

                    foreach (TalkMessageDecoratorBase msgdecorator in latestMessages)
                    {
                        if (msgdecorator.FromUserId != UserService.GetCurrentUserId() || firstTimeLoad)
                        {
                            bool isAdded = m_target.AddTalkMessage(UserService.GetCurrentUserId(), toUserId, msgdecorator);
                            if (isAdded)
                            {
                                // Published for each message that AddTalkMessage actually adds;
                                // messages it reports as not added raise no event.
                                NewMessageEvent.Instance.Publish(new NewMessageEventArgs() { Conversation = Talker.TalkTarget });
                                if (!hasNewMessageBeenAdded)
                                {
                                    hasNewMessageBeenAdded = true;
                                }
                            }

                            // Received images whose status is still pending are downloaded in the
                            // background whether or not AddTalkMessage added them this time.
                            ImageMessageDecorator imageMesageDecorator = msgdecorator as ImageMessageDecorator;
                            if (imageMesageDecorator != null
                                && imageMesageDecorator.IsStatusPending())
                            {
                                AsyncDownloadImage(imageMesageDecorator);
                            }
                        }
                    }

                    MessagePosted = false;

                    // A batch of fewer than 20 messages clears HasMoreHistoryMessage; for example
                    // 7 new messages turn the history prompt off, while a full batch of 20 leaves
                    // the flag as it was.
                    if (latestMessages != null && latestMessages.Count < 20)
                    {
                        Talker.HasMoreHistoryMessage = false;
                    }

                    // Only polls raise the unread flag; a first load is followed by
                    // ScrollToBottom, which clears that flag anyway.
                    if (!firstTimeLoad)
                    {
                        if (hasNewMessageBeenAdded)
                        {
                            Talker.HasUnreadMessage = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtilities.LogWarn(this, ex.ToString(), ex);
                }
            }, null);
        }

        /// <summary>
        /// Loads older messages through Talker on the calling background thread, then adds them on
        /// the UI thread. An empty or null batch ends history paging; otherwise paging stays open
        /// only while a batch has at least 20 messages, so a batch of 12 marks the history as
        /// exhausted. Pending images that were newly added are downloaded in the background.
        /// </summary>
        private void GetHistoryMessages()
        {
            List<TalkMessageDecoratorBase> historyMessages = Talker.GetHistoryMessages();

            this.Dispatcher.Invoke((Action)delegate ()
            {
                try
                {
                    if (historyMessages == null || historyMessages.Count == 0)
                    {
                        Talker.HasMoreHistoryMessage = false;
                        return;
                    }

                    Talker.HasMoreHistoryMessage = historyMessages.Count >= 20;

                    foreach (TalkMessageDecoratorBase msgdecorator in historyMessages)
                    {                        
                        bool isAdded = m_target.AddHistoryMessage(UserService.GetCurrentUserId(), Talker.TalkTarget.Id, msgdecorator);
                        if (isAdded)
                        {
                            ImageMessageDecorator imageMesageDecorator = msgdecorator as ImageMessageDecorator;
                            if (imageMesageDecorator != null
                                && imageMesageDecorator.IsStatusPending())
                            {
                                AsyncDownloadImage(imageMesageDecorator);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtilities.LogWarn(this, ex.ToString(), ex);
                }
            }, null);
        }

        // get message from message box
        private void SendMessageFromChatBox()
        {
            if (Talker == null)
            {
                return;
            }

            m_target = Talker.TalkTarget;
            // retrive text from chat box. 
            string strMsg = getString(edtMsg);
            // The length check runs on the untrimmed text and the trim happens afterward, so the
            // placeholder and the sent message both use the trimmed text.
            if (strMsg == null || strMsg.Length == 0)
            {
                return;
            }

            if (UIUtility.IsMessageTooLong(strMsg))
            {
                SmartMonkeyMessageBox.ShowErrorMessage(string.Format(SmartMonkey.Resources.Resources.MessageTooLong, 1000.ToString()), this);
                return;
            }

            string strTrimMsg = strMsg.Trim();
            string fileName = null;
            if (TempFileName != null)
            {
                // copy when send
                fileName = string.Copy(TempFileName);
            }

            // The returned local id is passed into SendMessage so that the server result can be
            // tied back to this placeholder when SendMessageCallBack updates the cache.
            string tempMsgId = ShowLatestMessages(strTrimMsg, fileName, null);

            // The lambda captures the locals strTrimMsg and fileName rather than the field, so
            // clearing TempFileName and the box below doesn't change what gets sent.
            SendMessageOrFilesDel dele = new SendMessageOrFilesDel(delegate()
            {
                return Talker.SendMessage(strTrimMsg, fileName, tempMsgId);
            });
            dele.BeginInvoke(new AsyncCallback(SendMessageCallBack), null);

            //clear file
            TempFileName = null;

            // clear message
            edtMsg.Document.Blocks.Clear();
            MessagePosted = true;

            ScrollToBottom();
        }

        /// <summary>
        /// Runs on a pool thread when a chat box send finishes. It recovers the delegate from the
        /// remoting AsyncResult, calls EndInvoke to get the SendMessageResult, and posts a cache
        /// update to the UI thread. A null result skips the update, and an exception from
        /// SendMessage is rethrown by EndInvoke here.
        /// </summary>
        private void SendMessageCallBack(IAsyncResult asynRes)
        {
            if (asynRes == null)
            {
                return;
            }

            AsyncResult objResult = asynRes as AsyncResult;
            if (objResult == null)
            {
                return;
            }

            SendMessageOrFilesDel del = objResult.AsyncDelegate as SendMessageOrFilesDel;
            if (del == null)
            {
                return;
            }

            SendMessageResult callbackRes = del.EndInvoke(asynRes);

            if (callbackRes == null)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                MonkeyDataCacheManager.UpdateTalkMessage(UserService.GetCurrentUserId(), callbackRes);
            }));
        }

        /// <summary>
        /// Creates a temporary message for text or a file, gives it the supplied local id or a new
        /// GUID string, and adds it to the conversation so it shows right away. It returns that id,
        /// or the supplied id unchanged when no temporary message could be created.
        /// </summary>
        private string ShowLatestMessages(string sentMessage, string sentFile, string localMessageId)
        {
            TalkMessageDecoratorBase tmpMsg = UIUtility.CreateTempTalkMessage(sentMessage, sentFile, Talker.TalkTarget.ChatType);

            if (tmpMsg != null)
            {
                // A resend passes the failed message's existing LocalMessageId, so the retry
                // reuses the same id instead of starting a new entry.
                tmpMsg.LocalMessageId = localMessageId ?? GUIDUtility.CreateGUIDStr();

                // add to messages(this add will trigger a talk message display)
                string fromUserId = Talker.TalkTarget.Id;
                bool isAdded = Talker.TalkTarget.AddTalkMessage(UserService.GetCurrentUserId(), fromUserId, tmpMsg);
                if (isAdded)
                {
                    NewMessageEvent.Instance.Publish(new NewMessageEventArgs() { Conversation = Talker.TalkTarget });
                }
            }

            return tmpMsg == null ? localMessageId : tmpMsg.LocalMessageId;
        }

        #region events

        /// <summary>
        /// Plain Enter sends the message and is marked handled so no newline is inserted; Enter
        /// with Alt, Ctrl, Shift or the Windows key held falls through to the normal editing
        /// behavior.
        /// </summary>
        private void OnMessageInputKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // if none of the control key is pressed.
                if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Alt)
                    && !e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control)
                    && !e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift)
                    && !e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Windows))
                {
                    // handle enter key, send the message instead of entering a newline
                    if (e.Key == Key.Enter)
                    {
                        e.Handled = true;
                        SendMessageFromChatBox();
                    }

                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }


        /// <summary>
        /// After a key that can remove content, clears TempFileName when no image is left in the
        /// document, so a deleted image isn't sent with the next message.
        /// </summary>
        private void OnMessageInputKeyUp(object sender, KeyEventArgs e)
        {
            // make sure the UI match the model
            if (IsDeleteKey(e))
            {
                if (!FileUtilities.IsImageInFlowDocument(edtMsg.Document))
                {
                    e.Handled = true;
                    TempFileName = null;
                    return;
                }
            }
        }

        private bool IsDeleteKey(KeyEventArgs e)
        {
            // Z and X count whatever modifiers are held, so typing those letters also triggers the
            // image check.
            return e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Z || e.Key == Key.X;
        }

        /// <summary>
        /// A drop of exactly one file sends it immediately, together with any text in the box; a
        /// drop of several files is ignored.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Count() == 1)
                {
                    SendFileImpl(files[0]);
                }
            }
        }

        /// <summary>
        /// Shows the drop cursor only for a drag of exactly one file, matching what OnDrop will
        /// accept.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Count() == 1)
                {
                    e.Effects = DragDropEffects.Move | DragDropEffects.Copy;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Inserts a chosen jpg, bmp or png into the input box and records its path so the next
        /// chat box send attaches it.
        /// </summary>
        private void OnInsertImage(object sender, RoutedEventArgs e)
        {
            // open dialog and select file.
            string strImage = UIUtility.SelectFileForSending("Image files(*.jpg,*.bmp,*.png)|*.jpg;*.bmp;*.png", this);
            if (string.IsNullOrEmpty(strImage))
            {
                return;
            }

            string reason = string.Empty;
            if (!FileUtilities.IsExistingImageFile(strImage, out reason))
            {
                MessageBox.Show(reason);
                return;
            }

            try
            {
                // The image is loaded straight from the chosen path, and InsertImage must report
                // success before TempFileName is changed.
                BitmapImage btimg = new BitmapImage(new Uri(strImage)).Clone();
                if (SmartMonkey.Utilities.ChatBoxHelper.InsertImage(edtMsg, btimg))
                {
                    TempFileName = strImage;
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        /// <summary>
        /// A cancelled dialog yields an empty name, which SendFileImpl ignores, but the view still
        /// scrolls to the bottom.
        /// </summary>
        private void OnSendFile(object sender, RoutedEventArgs e)
        {
            string fileName = UIUtility.SelectFileForSending("Files(*.*)|*.*", this);

            SendFileImpl(fileName);

            ScrollToBottom();
        }

        /// <summary>
        /// Validates the file, sends it with the current input text as its message, and clears the
        /// box.
        /// </summary>
        private void SendFileImpl(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            string reason = string.Empty;
            if (!UIUtility.IsFileValidForSending(filePath, ref reason))
            {
                SmartMonkeyMessageBox.ShowErrorMessage(reason, this);
                return;
            }

            string strMsg = getString(edtMsg);
            AsyncSendFile(strMsg, filePath, null);
            edtMsg.Document.Blocks.Clear();
        }

        /// <summary>
        /// Sends a file with optional text. Text that is too long or a file of zero bytes shows an
        /// error and sends nothing. Otherwise it shows a placeholder, runs SendMessage through
        /// BeginInvoke and, when that finishes, updates the message cache from the pool thread. A
        /// resend passes the earlier localMessageId so the placeholder keeps its id.
        /// </summary>
        private void AsyncSendFile(string sentMessage, string sentFile, string localMessageId)
        {
            if (UIUtility.IsMessageTooLong(sentMessage))
            {
                SmartMonkeyMessageBox.ShowErrorMessage(string.Format(SmartMonkey.Resources.Resources.MessageTooLong, 1000.ToString()), this);
                return;
            }

            // FileInfo.Length reads the file from disk, so the size check reflects the file as it
            // is at send time.
            FileInfo fileInfo = new FileInfo(sentFile);
            if (fileInfo.Length <= 0)
            {
                SmartMonkeyMessageBox.ShowErrorMessage(SmartMonkey.Resources.Resources.FailedToSendZeroFile, this);
                return;
            }

            // give some ui feedback here (show a blank file) and send message from background.
            try
            {
                string tempMsgId = ShowLatestMessages(sentMessage, sentFile, localMessageId);
                if (Talker == null)
                {
                    return;
                }

                m_target = Talker.TalkTarget;
                SendMessageOrFilesDel dele = new SendMessageOrFilesDel(() =>
                {
                    SendMessageResult result;
                    result = Talker.SendMessage(sentMessage, sentFile, tempMsgId);

                    return result;

                });

                // This path passes the delegate itself as the async state and reads it back from
                // AsyncState, unlike SendMessageCallBack, which gets it from the remoting
                // AsyncResult.
                dele.BeginInvoke(new AsyncCallback((asyncResult) =>
                {
                    SendMessageOrFilesDel del = asyncResult.AsyncState as SendMessageOrFilesDel;
                    if (del != null)
                    {
                        SendMessageResult callbackRes = del.EndInvoke(asyncResult);
                        MonkeyDataCacheManager.UpdateTalkMessage(UserService.GetCurrentUserId(), callbackRes);
                    }

                }), dele);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        #region ChatBoxInitailCode

        /// <summary>
        /// Convert string from chatbox to string
        /// </summary>
        /// <param name="rtb"></param>
        /// <returns></returns>
        private string getString(RichTextBox rtb)
        {
            TextRange textRange = new TextRange(
                rtb.Document.ContentStart,
                rtb.Document.ContentEnd);
            return textRange.Text;
        }



        #endregion

        #endregion

        /// <summary>
        /// Clears the clipboard, tells Talker the clipboard changed, waits 300 ms on the UI thread
        /// and then starts the screen capture; the finished image comes back through
        /// OnScreenCaputred.
        /// </summary>
        private void OnCaptureScreen(object sender, RoutedEventArgs e)
        {
            Clipboard.Clear();

            // Talker is read here without a null check, so this handler expects a conversation to
            // be set.
            Talker.OnSelectionOrClipboardChanged(true);
            Thread.Sleep(300);
            ScreenCaputre.Start(MONITOR_WARNING_PIXEL, LastSize);
        }

        /// <summary>
        /// Both delegates are run through BeginInvoke and EndInvoke, the delegate-based
        /// asynchronous pattern that .NET Framework provides.
        /// </summary>
        private delegate string SaveFilesDel();
        private delegate SendMessageResult SendMessageOrFilesDel();

        // asynchronous access to server, fire event when finish
        private void SynchornizeSaveFileToLocal(string localFilePath, FileMessageDecorator msgdecorator)
        {

            File.Delete(localFilePath);
            SaveFilesDel dele = new SaveFilesDel(delegate()
            {
                UIUtility.AnimateSavingFile(SaveReceivedFileToLocal, msgdecorator.FileId, localFilePath, msgdecorator);
                return localFilePath;
            });
            dele.BeginInvoke(OnSaveFilesComplete, dele);
        }

        // double click image to open it
        private void OnViewImage(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a left double click on an Image opens it.
                if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2 && sender is Image)
                {
                    Image imgBox = sender as Image;
                    if (imgBox == null)
                    {
                        return;
                    }
                    string strFile = imgBox.Source.ToString().Substring(8);
                    Process.Start(strFile);
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Context menu version: opens the image's local ImagePath with its default program.
        /// </summary>
        private void OnViewImage(object sender, RoutedEventArgs e)
        {
            try
            {
                ImageMessageDecorator imageMsg = GetMenuDataContext(sender) as ImageMessageDecorator;
                if (imageMsg == null)
                {
                    return;
                }

                string strFile = imageMsg.ImagePath;
                if (string.IsNullOrEmpty(strFile))
                {
                    return;
                }
                Process.Start(strFile);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        #region Image View

        /// <summary>
        /// Unless the add-on service reports the one product name tested here, disables the first
        /// context menu item whose header text equals the SendModel resource string.
        /// </summary>
        private void ContextMenu_Initialized(object sender, EventArgs e)
        {
            if (ServiceFactory.CreateAddonService().ProductName == "REVIT")
                return;

            ContextMenu menu = (ContextMenu)sender;

            if (menu != null)
            {
                foreach (MenuItem item in menu.Items)
                {
                    if (item.Header.ToString() == SmartMonkey.Resources.Resources.SendModelMenu)
                    {
                        item.IsEnabled = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports to Talker whether the input box selection is empty each time it changes.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            RichTextBox edt = sender as RichTextBox;
            if (edt == null || Talker == null)
                return;

            bool isEmpty = edt.Selection.IsEmpty;
            Talker.OnSelectionOrClipboardChanged(isEmpty);
        }

        #endregion
        #region File View

        // save received file to local without show any process bar
        private void SaveReceivedFileToLocal(string fileId, string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(fileId))
            {
                return;
            }
            RestfulAPI.DownloadFile(fileId, filePath);
        }

        /// <summary>
        /// Copies an image that is already stored at ImagePath to the location the user picks;
        /// cancelling the dialog returns without copying.
        /// </summary>
        private void OnSaveImage(object sender, RoutedEventArgs e)
        {
            try
            {
                ImageMessageDecorator imageMsg = GetImageMenuDataContext(sender);
                if (imageMsg == null)
                {
                    return;
                }

                string fileName = imageMsg.ImageName;
                string savedFileName = UIUtility.ShowSaveFileDialog(fileName);

                if (string.IsNullOrEmpty(savedFileName))
                {
                    return;
                }

                FileUtilities.SaveLocalFile(imageMsg.ImagePath, savedFileName);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }

        }

        /// <summary>
        /// Completion callback for an open-after-download, run on a pool thread. It gets the saved
        /// path from EndInvoke and opens the file; when the file can't be opened, or is missing
        /// because the download failed, it shows a message through the Dispatcher.
        /// </summary>
        private void GoToOpenFile(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                return;
            }

            SaveFilesDel dele = asyncResult.AsyncState as SaveFilesDel;
            if (dele == null)
            {
                return;
            }

            string filePath = dele.EndInvoke(asyncResult);

            // open the file path again.
            if (File.Exists(filePath))
            {
                if(!FileUtilities.OpenLocalFile(filePath))
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SmartMonkeyMessageBox.ShowMessage(SmartMonkey.Resources.Resources.OpenFileDialogTitle,
                        string.Format(SmartMonkey.Resources.Resources.OpenFileCannotFormat, filePath), PopMessageType.OK, this, PopMessageContentType.Plain);
                    }));
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Only the file name, not the cache path, is shown in the download failure
                    // message.
                    string name = new FileInfo(filePath).Name;
                    SmartMonkeyMessageBox.ShowMessage(SmartMonkey.Resources.Resources.OpenFileDialogTitle,
                    string.Format(SmartMonkey.Resources.Resources.CannotOpenFileDueToDownloadFailure, name), PopMessageType.OK, this, PopMessageContentType.Plain);
                }));
                       
            }
        }

        // when the user click "Open" menu, download a file from server, save it local fire, and open the local file.
        // in order to save time, if no local file is found, we just open the file in the given path/
        private void OnOpenFile(object sender, RoutedEventArgs e)
        {
            FileMessageDecorator fileMessage = GetFileMenuDataContext(sender);
            OpenFile(fileMessage);
        }

        private void OnDoubleClickFile(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is ContentControl)
                {
                    ContentControl control = sender as ContentControl;
                    FileMessageDecorator fileMessage = control.DataContext as FileMessageDecorator;
                    OpenFile(fileMessage);
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens a file message. A message with a FileId is looked up in the cache at cache folder,
        /// then FileId, then file name; if present it opens directly, otherwise the download runs
        /// and GoToOpenFile opens it afterward. A message without a FileId is treated as a local
        /// file at FileUrl.
        /// </summary>
        private void OpenFile(FileMessageDecorator fileMessage)
        {
            try
            {
                if (fileMessage == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(fileMessage.FileId))
                {
                    string name = fileMessage.FileName;

                    string cachePath = FileUtilities.GetDownloadCachePath();
                    string fileFolder = Path.Combine(cachePath, fileMessage.FileId);
                    string filePath = Path.Combine(fileFolder, name);//my copy

                    // Both checks make sure the FileId and file name taken from the message
                    // resolve inside the cache folder; a name like ..\x.txt would resolve outside
                    // it and is logged and refused.
                    if (!IsPathInsideFolder(cachePath, fileFolder) || !IsPathInsideFolder(fileFolder, filePath))
                    {
                        LogUtilities.LogWarn(this, "invalid file name in message: " + name, null);
                        return;
                    }

                    //if already downloaded
                    if (File.Exists(filePath))
                    {
                        if(!FileUtilities.OpenLocalFile(filePath))
                            SmartMonkeyMessageBox.ShowMessage(SmartMonkey.Resources.Resources.OpenFileDialogTitle, string.Format(SmartMonkey.Resources.Resources.OpenFileCannotFormat, filePath), PopMessageType.OK, this, PopMessageContentType.Plain);
                    }
                    else
                    {
                        if (!Directory.Exists(fileFolder))
                        {
                            Directory.CreateDirectory(fileFolder);
                        }

                        // Must be set before SynchornizeSaveFileToLocal, which reads the field
                        // when it starts the download; this is what makes the file open once it
                        // arrives.
                        OnSaveFilesComplete = new AsyncCallback(GoToOpenFile);
                        SynchornizeSaveFileToLocal(filePath, fileMessage);
                    }

                }
                else
                {
                    string fileUrl = fileMessage.FileUrl;

                    if (File.Exists(fileUrl))
                    {
                        if(!FileUtilities.OpenLocalFile(fileUrl))
                            SmartMonkeyMessageBox.ShowMessage(SmartMonkey.Resources.Resources.OpenFileDialogTitle, string.Format(SmartMonkey.Resources.Resources.OpenFileCannotFormat, fileUrl), PopMessageType.OK, this, PopMessageContentType.Plain);
                    }
                    else
                    {
                        SmartMonkeyMessageBox.ShowMessage(SmartMonkey.Resources.Resources.OpenFileDialogTitle,
                    string.Format(SmartMonkey.Resources.Resources.FileNotExsitMessageFormat, fileUrl), PopMessageType.OK, this, PopMessageContentType.Plain);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        // when the user click "Save As" menu, pop-up a SaveFile Dialog to select the location to save to.
        // if a local file exists, copy the file, or else , download a file from server, then save it to local destination.
        private void OnSaveFile(object sender, RoutedEventArgs e)
        {
            // A cached copy is copied to the chosen location; otherwise the file downloads
            // straight to that location. Messages without a FileId copy from their local FileUrl,
            // or report that the file doesn't exist.
            try
            {
                FileMessageDecorator fileMessage = GetFileMenuDataContext(sender);
                if (fileMessage == null)
                {
                    return;
                }

                string fileName = fileMessage.FileName;
                string savedFileName = UIUtility.ShowSaveFileDialog(fileName);

                if (string.IsNullOrEmpty(savedFileName))
                {
                    return;
                }

                // Avoid goToOpenFile after SaveFile Event.
                OnSaveFilesComplete = null;

                if (!string.IsNullOrEmpty(fileMessage.FileId))
                {
                    string cachePath = FileUtilities.GetDownloadCachePath();
                    string fileFolder = Path.Combine(cachePath, fileMessage.FileId);
                    string filePath = Path.Combine(fileFolder, fileName);
                    // The same containment checks as in OpenFile; a name that fails them skips the
                    // cache and falls back to downloading directly to the chosen location.
                    if (IsPathInsideFolder(cachePath, fileFolder)
                        && IsPathInsideFolder(fileFolder, filePath)
                        && File.Exists(filePath))
                    {
                        UIUtility.AnimateSavingFile(FileUtilities.SaveLocalFile, filePath, savedFileName, fileMessage);
                        return;
                    }

                    SynchornizeSaveFileToLocal(savedFileName, fileMessage);
                    return;
                }

                string fileUrl = fileMessage.FileUrl;
                if (File.Exists(fileUrl))
                {
                    UIUtility.AnimateSavingFile(FileUtilities.SaveLocalFile, fileUrl, savedFileName, fileMessage);
                    return;
                }

                SmartMonkeyMessageBox.ShowMessage(SmartMonkey.Resources.Resources.SaveFileDialogTitle,
                    string.Format(SmartMonkey.Resources.Resources.FileNotExsitMessageFormat, fileUrl), PopMessageType.OK, this, PopMessageContentType.Plain);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        // for some reason the file is not uploaded successfully, we may need to resend
        private void OnResendFile(object sender, RoutedEventArgs e)
        {
            // Resends the file at FileUrl with its original text and LocalMessageId, so the
            // existing placeholder is reused; a message without a FileUrl does nothing.
            try
            {
                FileMessageDecorator fileMessage = GetFileMenuDataContext(sender);
                if (fileMessage == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(fileMessage.FileUrl))
                {
                    return;
                }
                AsyncSendFile(fileMessage.Message, fileMessage.FileUrl, fileMessage.LocalMessageId);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles clicks both on the image itself, using its DataContext, and on context menu
        /// items, using the menu's DataContext.
        /// </summary>
        private void OnResendOrRedownloadImage(object sender, RoutedEventArgs e)
        {
            try
            {
                var img = sender as Image;
                ImageMessageDecorator imageMsg = null;

                if (img != null)
                    imageMsg = img.DataContext as ImageMessageDecorator;
                else
                    imageMsg = GetMenuDataContext(sender) as ImageMessageDecorator;

                if (imageMsg == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(imageMsg.ImagePath))
                {
                    return;
                }

                // DownloadError is what AsyncDownloadImage sets when RedownloadFile fails, so such an
                // image is downloaded again. Any other status resends the local image under its
                // existing local id.
                if (imageMsg.SendOrSaveStatus == SendOrSaveStatus.DownloadError)
                {
                    // Setting the pending status before the download restarts marks the image as
                    // loading again.
                    imageMsg.SendOrSaveStatus = SendOrSaveStatus.SavingPending;
                    AsyncDownloadImage(imageMsg);
                }
                else
                    AsyncSendFile(imageMsg.Message, imageMsg.ImagePath, imageMsg.LocalMessageId);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Marks the image as loading and downloads it on a background task; NotifyFinishLoading
        /// receives SavingSuccess or DownloadError depending on whether RedownloadFile returned
        /// true.
        /// </summary>
        private void AsyncDownloadImage(ImageMessageDecorator imageMessage)
        {
            imageMessage.IsLoading = true;
            Task.Factory.StartNew(() =>
            {
                var downloaded = RestfulAPI.RedownloadFile(imageMessage.ImagePath);
                var status = downloaded ? SendOrSaveStatus.SavingSuccess : SendOrSaveStatus.DownloadError;

                imageMessage.NotifyFinishLoading(status);
            });
        }

        /// <summary>
        /// Walks from a clicked MenuItem to its parent ContextMenu and returns that menu's
        /// DataContext, which is the message the menu was opened on; any other sender, or an item
        /// not directly inside a ContextMenu, gives null.
        /// </summary>
        private static object GetMenuDataContext(object sender)
        {
            if (sender == null)
            {
                return null;
            }

            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return null;
            }

            ContextMenu ctx = menuItem.Parent as ContextMenu;
            if (ctx == null)
            {
                return null;
            }

            return ctx.DataContext;
        }
        private static ImageMessageDecorator GetImageMenuDataContext(object sender)
        {
            return GetMenuDataContext(sender) as ImageMessageDecorator;
        }

        private static FileMessageDecorator GetFileMenuDataContext(object sender)
        {
            return GetMenuDataContext(sender) as FileMessageDecorator;
        }

        /// <summary>
        /// Resolves both paths and checks that path starts with folder plus one separator, ignoring
        /// case. For example, folder C:\cache gives the root C:\cache\, so C:\cache\a1\x.txt
        /// passes, while C:\cache2\x.txt and C:\cache\a1\..\..\x.txt fail.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            // Trimming trailing separators before adding exactly one keeps C:\cache and C:\cache\
            // equal, and the added separator stops a sibling folder that shares the prefix from
            // passing.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

       
        #endregion

        /// <summary>
        /// Writes the conversation to a text file the user picks, named by default after the
        /// display name plus today's date, for example Team(yyyyMMdd).txt. The server fetch and the
        /// file write run off the UI thread, and failures are only logged.
        /// </summary>
        private void OnExportChatHistory(object sender, RoutedEventArgs e)
        {
            try
            {
                string defaultFileName = Talker.TalkTarget.DisplayName + "(" + DateTime.Now.ToString("yyyyMMdd") + ").txt";
                string savedFileName = UIUtility.ShowSaveFileDialog(defaultFileName);

                if (string.IsNullOrEmpty(savedFileName))
                {
                    return;
                }

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // 3000 is passed as the third argument of GetMessages; a failed request is
                        // logged and yields null, which the continuation treats as nothing to
                        // export.
                        return RestfulAPI.GetMessages(Talker.TalkTarget.ChatType, Talker.TalkTarget.Id, 3000);
                    }
                    catch (Exception ex)
                    {
                        LogUtilities.LogWarn(this, "failed to get messages", ex);
                    }

                    return null;
                }).ContinueWith((t) =>
                {
                    if (t.Result == null || t.Result.Messages == null) 
                        return;

                    try
                    {
                        // Messages are sorted by SendTime before writing, so the file reads oldest
                        // first whatever order the server returns.
                        List<SmartMonkey.Contract.DataContracts.Message_Get_Response> messages = t.Result.Messages.OrderBy(talkMessage => talkMessage.SendTime).ToList();
                        using (TextWriter writer = new StreamWriter(savedFileName))
                        {
                            foreach (var msg in messages)
                            {
                                // Each line reads sender name, message text, then send time
                                // converted to local time; a message without a sender gets an
                                // empty name.
                                writer.WriteLine(string.Format("{0}: {1} {2}", msg.FromUser != null ? msg.FromUser.UserName : string.Empty, msg.Message, TimeZone.CurrentTimeZone.ToLocalTime(msg.SendTime)));
                            }
                            writer.Close();
                        }
                    }
                    catch(Exception ex)
                    {
                        LogUtilities.LogWarn(this, "failed to export messages", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(this, "failed to export chat history", ex);
            }
        }

        /// <summary>
        /// Loads older messages only when the list has at least one item and Talker reports that
        /// more history exists.
        /// </summary>
        private void OnViewHistoryMessages(object sender, RoutedEventArgs e)
        {
            if (TalkListBox.Items == null
                || TalkListBox.Items.Count <= 0)
                return;

            if (!Talker.HasMoreHistoryMessage)
            {
                return;
            }

            ClickToViewHistoryMessage();
        }

        /// <summary>
        /// Jumps to the newest messages only when there are at least two items and an unread flag
        /// is set; ScrollToBottom then clears the flag.
        /// </summary>
        private void OnViewNewMessages(object sender, RoutedEventArgs e)
        {
            if (TalkListBox.Items == null
                || TalkListBox.Items.Count <= 1)
                return;

            if (!Talker.HasUnreadMessage)
            {
                return;
            }

            ScrollToBottom();
        }
        
        /// <summary>
        /// Handles the wheel by hand. Delta is positive for wheel up, so offset minus Delta at or
        /// below 0 means this step would reach the top: with offset 100 and Delta 120, 100 − 120 =
        /// −20 triggers the top handling. Further down, offset 500 with Delta 120 scrolls to 380.
        /// </summary>
        private void OnMouseWheelScroll(object sender, MouseWheelEventArgs e)
        {
            if (TalkListScrollViewer.VerticalOffset - e.Delta <= 0)
            {
                // The first time the top is reached with 20 or more items and no history flag,
                // this only turns the history flag on and marks history as viewed; a later wheel
                // step at the top then loads history.
                if (!Talker.IsHistoryViewed && !Talker.HasMoreHistoryMessage 
                    && TalkListBox.Items != null && TalkListBox.Items.Count >= 20)
                {
                    Talker.HasMoreHistoryMessage = true;
                    Talker.IsHistoryViewed = true;
                }
                else if (Talker.HasMoreHistoryMessage)
                {
                    ScrollToViewHistoryMessage();
                }
                else
                    TalkListScrollViewer.ScrollToTop();
            }
            else
                TalkListScrollViewer.ScrollToVerticalOffset(TalkListScrollViewer.ContentVerticalOffset - e.Delta);
        }

        /// <summary>
        /// Snaps to the bottom whenever the view ends up within MessageHeight of it:
        /// ScrollableHeight 1000 with offset 950 gives 1010 ≥ 1000, so it snaps, while offset 900
        /// gives 960 and stays put.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (TalkListScrollViewer.ContentVerticalOffset + MessageHeight >= TalkListScrollViewer.ScrollableHeight)
            {
                ScrollToBottom();
            }
        }

        /// <summary>
        /// Loads a history batch in the background and then moves to the top of the list on the UI
        /// thread.
        /// </summary>
        private void ClickToViewHistoryMessage()
        {
            Task.Factory.StartNew(() =>
            {
                GetHistoryMessages();
            }).ContinueWith((t) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    TalkListScrollViewer.ScrollToTop();
                }));
            });
        }

        /// <summary>
        /// Loads a history batch from the wheel and afterward scrolls so that the item that was
        /// first before the load is back in view. IsGettingHistoryMessage stops a second load from
        /// starting until the task's finally block clears it.
        /// </summary>
        private void ScrollToViewHistoryMessage()
        {
            if (TalkListBox.Items == null
                || TalkListBox.Items.Count <= 0)
                return;

            // Captured before loading, because after older messages arrive, Items[0] may refer to
            // a different item.
            object prevHeader = TalkListBox.Items[0];

            if (IsGettingHistoryMessage)
            {
                return;
            }
            // set flag
            IsGettingHistoryMessage = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    GetHistoryMessages();
                }
                finally
                {
                    IsGettingHistoryMessage = false;
                }
            }).ContinueWith((t) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    TalkListBox.ScrollIntoView(prevHeader);
                }));
            });
        }   

        /// <summary>
        /// Scrolling to the bottom counts as having seen new messages, so it also clears Talker's
        /// unread flag.
        /// </summary>
        private void ScrollToBottom()
        {
            TalkListScrollViewer.ScrollToBottom();
            if (Talker != null)
                Talker.HasUnreadMessage = false;
        }
    }
}
