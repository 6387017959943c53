/*
 * Static helpers behind the chat client's WPF screens: saving, picking, checking and sending
 * files, showing and answering pop-up notifications, moving contacts between categories, searching
 * the visual tree, and turning message markup into clickable text. SelectFileForSending and
 * IsFileValidForSending screen a local file, and SendFile checks the same 20 MB limit again before
 * it uploads the file to storage, copies it into the image cache and posts a message that points
 * at the stored file id. ShowNotification, AcceptNotification and DismissNotification share the
 * SMKNotifier singleton and the per-user notification cache in MonkeyDataCacheManager.
 * ShowNotification also keeps a static list of the ids it has already popped up, and that list
 * lives for the whole process. The user32 imports let the window helpers restore the main window
 * and test whether it is visible when the control is not inside a WPF Window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.ViewModels;
using Autodesk.UserControls;
using Microsoft.Win32;
using SmartMonkey.Common;
using Size = System.Windows.Size;
using SMKResources = Autodesk.SmartMonkey.Resources;
using System.Windows.Data;
   
namespace Autodesk.SmartMonkey
{
    public class UIUtility
    {
        /// <summary>
        /// Value 1 for ShowWindow, which restores a minimized window to its normal size and
        /// position.
        /// </summary>
        public const int SW_SHOWNORMAL = 1;       

        /// <summary>
        /// Reads the cursor position in screen pixels; GetMousePosition uses it to turn that point
        /// into coordinates relative to a visual.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(ref Win32Point pt);

        #region native method

        /// <summary>
        /// True when the window behind the handle is minimized to an icon.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow); //Windows交互相关

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hwnd);  //Windows交互相关

        #endregion native method

        /// <summary>
        /// notification中已弹出的通知列表
        /// </summary>
        private static List<string> s_popUppedNotificationIds = new List<string>();

        /// <summary>
        /// 保存文件，并在保存前后更新消息的保存状态
        /// </summary>
        /// <param name="action"></param>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void AnimateSavingFile(Action<string, string> action, string source, string destination, FileMessageDecorator fmDecorator)
        {
            // Marks the message as pending before the save runs, so the UI can show progress while
            // the copy is in flight.
            Action beginAction = () => fmDecorator.SendOrSaveStatus = SendOrSaveStatus.SavingPending;
            Action completeAction = () =>
            {
                // The save counts as a success only if the destination exists and holds at least
                // one byte; a missing or zero-length file is treated as a failure.
                if (File.Exists(destination) && new FileInfo(destination).Length != 0)
                {
                    fmDecorator.SendOrSaveStatus = SendOrSaveStatus.SavingSuccess;
                }
                else
                {
                    fmDecorator.SendOrSaveStatus = SendOrSaveStatus.SavingFail;
                }
            };

            // The pending action and the result check are both handed to the block that wraps the
            // save, and the status shown to the user comes from the file on disk rather than from
            // any return value of the action.
            using (new BeforeAndAfterBlock(beginAction, completeAction))
            {
                action(source, destination);
            }   
        }        

        /// <summary>
        /// 保存文件对话框UI
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>文件路径</returns>
        public static string ShowSaveFileDialog(string fileName)
        {
            // Invalid characters are stripped first so the dialog gets a usable default name; for
            // "report.pdf" the extension is ".pdf", extName is "pdf", and the filter is formatted
            // with "PDF" and "pdf".
            string downloadFileName = RemoveInvalidCharacterFromFileName(fileName);
            string extension = Path.GetExtension(downloadFileName);
            // Substring(1) drops the leading dot; a name without an extension gives an empty
            // extName, and the filter is then formatted with empty strings.
            string extName = string.IsNullOrEmpty(extension) ? string.Empty : extension.Substring(1);

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.FileName = downloadFileName;
            dlg.Filter = string.Format(SMKResources.Resources.SaveFilePath, extName.ToUpper(), extName);
            dlg.Title = SMKResources.Resources.SaveFileDialogTitle;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }
            // An empty string means the user cancelled, so callers test for empty rather than for
            // null.
            return string.Empty;
        }

        /// <summary>
        /// 传输文件
        /// </summary>
        /// <param name="localFileName"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static SendMessageResult SendFile(TalkPageViewModel Talker,string localFileName, string message, string fileName, string extName)
        {
            // The result always carries the file type and the target id, even on failure; callers
            // can tell that the upload failed because FileId is empty and ServerMessageId is
            // unset.
            var sendMessageResult = new SendMessageResult();
            sendMessageResult.Type = SendMessageType.File;
            sendMessageResult.MessageTargetId = Talker.TalkTarget.Id;   

            try
            {
                FileInfo fileInfo = new FileInfo(localFileName); 
                // 20971520 is 20 × 1024 × 1024 bytes. An oversize file returns at once with no
                // FileId, and nothing is uploaded.
                if (fileInfo.Length > 20971520L) //图片最大上传大小 20MB
                {//文件超过了上传大小限制                  
                    return sendMessageResult;
                }             
               
                var fileData = UploadFile2S3(localFileName, fileName, extName);

                if (fileData != null)
                {
                    sendMessageResult.FileId = fileData.FileId;
                    // Caching and sending happen only when storage gave back a non-empty id,
                    // because the cache file name and the message both use that id.
                    if (!string.IsNullOrEmpty(fileData.FileId))
                    {
                        // The cached copy is named fileId.ext, for example "abc123.png", which
                        // lets later lookups by file id find the file locally without downloading
                        // it.
                        Copy2CacheFolder(localFileName, fileData.FileId, extName);
                        //发送图片消息
                        var messageResult = Talker.SendTextMessage(message, true, true, fileData); 
                        if (messageResult != null)
                        {
                            // Server id and send time are filled in only if SendTextMessage
                            // returned a result, so a message that was uploaded but not sent keeps
                            // its FileId but has no server id.
                            sendMessageResult.ServerMessageId = messageResult.MessageId;
                            sendMessageResult.ServerTimeStamp = messageResult.SendTime;
                        }
                    }                  
                }              
                
                return sendMessageResult;
            }
            catch (Exception ex)
            {
                // Any exception from reading the file, uploading, caching or sending is logged and
                // swallowed. The partly filled result is returned instead.
                LogUtilities.LogWarn(typeof(UIUtility), string.Format("Send file failed: {0}", localFileName), ex);
                return sendMessageResult;
            }
        }

        /// <summary>
        /// Uploads under the current user's Autodesk id and returns null when storage gives back a
        /// null or empty id, so the caller never sees a FileData without an id.
        /// </summary>
        private static FileData UploadFile2S3(string localFileName, string fileName, string extName)
        {
            FileData fileData = null;          
            string fileId = DB.Utility.UploadFileToStorage(DBAPI.UserService.GetInstance().GetAutodeskId(), localFileName);
            if (!string.IsNullOrEmpty(fileId))
            {
                fileData = new FileData() { FileId = fileId, FileName = fileName, FileExt = extName };
            }
            return fileData;
        }

        private static void Copy2CacheFolder(string localFile, string fileId, string extName)
        {
            // The cache file is written only if it does not exist yet, so sending the same stored
            // file twice does not overwrite the earlier copy.
            string cachedFileName = Path.Combine(FileUtilities.GetImageCachePath(), fileId + "." + extName);
            if (!File.Exists(cachedFileName))
            {
                FileUtilities.SaveLocalFile(localFile, cachedFileName);
            }
        }

        /// <summary>
        /// 创建一个临时对象TalkMessageDecoratorBase
        /// </summary>
        /// <param name="sentMessage"></param>
        /// <param name="sentFile"></param>
        /// <returns></returns>
        public static TalkMessageDecoratorBase CreateTempTalkMessage(string sentMessage, string sentFile, ChatType chatType)
        {
            // With no loaded profile there is no sender to show, so null is returned and no
            // temporary message is built.
            UserService userService = UserService.GetInstance();
            var userdtoProfile = userService.Profile;
            if (userdtoProfile == null)
            {
                return null;
            }
            var talk = TalkMessageDecoratorFactory.CreateTempMessageByThisClient(userdtoProfile, sentMessage, sentFile, chatType);

            return talk;
        }

        /// <summary>
        /// 显示notification
        /// </summary>
        /// <param name="isIconClicked"></param>
        public static void ShowNotification(bool isIconClicked)
        {
            // If the notifier window is already open, the call does nothing: the list is not
            // rebuilt and no sound plays.
            if (SMKNotifier.GetInstance().IsOpened())
            {
                return;
            }

            var userCache = MonkeyDataCacheManager.GetNotificationDataCache(UserService.GetCurrentUserId());
            var viewModel = SMKNotifier.GetInstance().ViewModel;

            List<NotificationDataBindingDecorator> notfications = null;

            // For an automatic pop-up, notifications whose ids are already in
            // s_popUppedNotificationIds are left out, so each one pops up at most once per
            // process. Clicking the icon shows every notification that has a message, including
            // ones already shown.
            if (!isIconClicked)
            {
                notfications = userCache.Notifications == null ? null : userCache.Notifications.Where(n => !string.IsNullOrEmpty(n.Message)
                    && !s_popUppedNotificationIds.Exists((id) => (id == n.NotificationId))).ToList();
            }
            else
            {
                notfications = userCache.Notifications == null ? null : userCache.Notifications.Where(n => !string.IsNullOrEmpty(n.Message)).ToList();
            }

            // A null list is replaced by an empty one, so the view model always gets a collection
            // to bind. The position is reset so the first item is the one displayed.
            viewModel.Notifications = new ListCollectionView(notfications ?? new List<NotificationDataBindingDecorator>());
            viewModel.CurrentPosition = 0;
            // The window is shown, the sound plays and ids are recorded only when something is
            // left to show; an empty result just leaves the notifier bound to an empty view.
            if ((notfications != null) && (notfications.Count > 0))
            {
                SMKNotifier.GetInstance().Show();

                SMKNotifier.GetInstance().Notify();
                // Ids are added only if not already present; within this class entries are only
                // ever added, never removed.
                notfications.ForEach(n => { if (!s_popUppedNotificationIds.Exists((id) => (id == n.NotificationId))) { s_popUppedNotificationIds.Add(n.NotificationId); } });

                //播放提示音
                System.Media.SoundPlayer soundPlayer = new System.Media.SoundPlayer();
                // The sound file name comes from the NotificationSound app setting and is resolved
                // against the folder of the running assembly.
                string assemblyDirectory = new FileInfo(CommonUtilities.AssemblyFullPath).DirectoryName;
                string soundFile = Path.Combine(assemblyDirectory, CommonUtilities.AppConfiguration.AppSettings.Settings["NotificationSound"].Value);
                // Only an existing file with a .wav extension is played, compared without regard
                // to case; any other setting fails silently.
                if (File.Exists(soundFile) && (new FileInfo(soundFile).Extension.ToLower() == ".wav"))
                {
                    soundPlayer.SoundLocation = soundFile;
                    soundPlayer.Play();
                }
            }
        }

        /// <summary>
        /// 遍历视觉树，获取当前区域的某种类型控件
        /// </summary>
        public static T GetVisualParent<T>(object childObject) where T : Visual
        {
            // The walk starts at the object itself, so a T passed in is returned unchanged. A
            // value that is not a DependencyObject gives null.
            DependencyObject child = childObject as DependencyObject;

            try
            {
                // Walks up one parent at a time until it finds a T or runs out of parents, and
                // stops at the first (closest) match.
                while ((child != null) && !(child is T))
                {
                    child = VisualTreeHelper.GetParent(child);
                }
            }
            catch (Exception ex)
            {
                // If GetParent throws, for example on a node that is not a visual, the failure is
                // logged, and because that node is not a T the method returns null.
                LogUtilities.LogWarn(typeof(UIUtility), ex.ToString(), ex);
            }

            return child as T;
        }

        /// <summary>
        /// 遍历视觉树，获取当前区域的某种类型控件
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;

            // Depth-first search through the visual tree that returns the first match in child
            // order, or null.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                T childType = child as T;
                if (childType == null)
                {
                    // For a ScrollViewer the search goes down into its Content instead of its
                    // visual children.
                    if (child is ScrollViewer)
                    {
                        child = (DependencyObject)(((ScrollViewer)child).Content);
                    }
                    // The recursion returns null for a null child, and the loop stops at the first
                    // branch that yields a match.
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null) { break; }
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;

                    // A T whose Name differs is skipped without searching its descendants, so a
                    // named element nested inside another T of the same type is not found.
                    if ((frameworkElement == null) || (frameworkElement.Name != childName))
                    {
                        continue;
                    }

                    foundChild = (T)child;
                    break;
                }
                else
                {
                    // With no name given, the first T reached wins.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Sequential layout of two 32-bit integers, matching the POINT structure that GetCursorPos
        /// fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };

        public static int GetListBoxItemOnMousePos(ListBox lb)
        {
            // -1 is returned whenever no item can be found: no list, nothing under the cursor, or
            // the hit is not inside a ListBoxItem.
            int itemIndex = -1; //Unknown

            if (lb == null)
                return itemIndex;

            // Uses the live cursor position instead of an event argument, so it can be called
            // outside mouse handlers. The screen point is first mapped into the list's own
            // coordinates.
            object activeListBoxItem = lb.InputHitTest(GetMousePosition(lb));
            if (activeListBoxItem == null)
                return itemIndex;

            ListBoxItem currentItem = UIUtility.GetVisualParent<System.Windows.Controls.ListBoxItem>(activeListBoxItem);
            if (currentItem == null)
                return itemIndex;
            else
                itemIndex = lb.Items.IndexOf(currentItem.DataContext); //Known
            return itemIndex;
        }

        /// <summary>
        /// 加好友
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="contactId"></param>
        /// <returns></returns>
        public static string AddContactFromSearch(string categoryId, string contactId)
        {
            // Returns null on success. Otherwise it returns a message for the user: a fixed text
            // for adding yourself, a resource text when the server refuses, or the exception's
            // message.
            string message = "";
            try
            {
                if (UserService.GetCurrentUserId() == contactId)
                {
                   message = "Can not add yourself as friend.";
                }
                else
                {
                    bool isSucceed = DBAPI.RestfulAPI.AddContactToCategory(contactId, categoryId);
                    if (isSucceed)
                    {
                        // The contact cache is refreshed only after the server confirms, so the
                        // local lists change only when the server call succeeds.
                        MonkeyDataCacheManager.UpdateContacts(UserService.GetCurrentUserId());
                        return null;
                    }
                    else
                    {
                        message = SMKResources.Resources.AddContactFailedMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(UIUtility), ex.Message, ex);
                message = ex.Message;
            }
            return message;
        }

        /// <summary>
        /// 把好友移动到别的category
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="souceCategory"></param>
        /// <param name="targetCategory"></param>
        public static bool MoveContactToOtherCategory(ContactDecorator contact, CategoryDecorator souceCategory, CategoryDecorator targetCategory, bool forCopy)
        {
            // Returns false with no server call when the contact or target is missing, or when
            // source and target are the same category.
            if ((contact == null) || (targetCategory == null))
            {
                return false;
            }

            if ((souceCategory != null) && (souceCategory.CategoryId == targetCategory.CategoryId))
            {
                return false;
            }

            bool removeResult = false;

            bool addResult = false;

            // The contact is added to the target on the server first; if that fails nothing
            // changes locally and false is returned.
            addResult = RestfulAPI.AddContactToCategory(contact.User.UserId, targetCategory.CategoryId);

            if (!addResult)
            {
                return false;
            }
            // Local lists are changed only after the server call succeeds, and the Contains check
            // keeps the target from holding the contact twice.
            if (!targetCategory.Contacts.Contains(contact))
            {
                targetCategory.Contacts.Add(contact);
            }

            // For a move, the contact leaves the source only if the server removal succeeds. A
            // failed removal still returns true, and the contact then stays in both categories.
            if (!forCopy && (souceCategory != null))
            {
                removeResult = RestfulAPI.RemoveContactFromCategory(contact.User.UserId, souceCategory.CategoryId);

                if (removeResult)
                {
                    souceCategory.Contacts.Remove(contact);
                }
            }
            if (!targetCategory.Contacts.Contains(contact))
            {
                targetCategory.Contacts.Add(contact);
            }
           
                if (!forCopy)
                {
                    if (removeResult)
                    {
                        souceCategory.Contacts.Remove(contact);
                    }
                }
            
            // Reloads the user's contacts into the shared cache after either a copy or a move.
            MonkeyDataCacheManager.UpdateContacts(UserService.GetCurrentUserId());
            return true;
        }

        #region Notification

        /// <summary>
        /// Answers whether the app is out of sight, meaning a notification pop-up should appear
        /// instead of relying on the main view. A null control gives false.
        /// </summary>
        public static bool WillShowNotificationPanel(FrameworkElement contextCtrl)
        {
            if (contextCtrl == null)
            {
                return false;
            }

            // A hidden control counts as out of sight without any window checks.
            if (contextCtrl.Visibility != Visibility.Visible)
            {
                return true;
            }

            // Inside a WPF Window, the window's minimized state alone decides the answer, and the
            // native checks below are skipped.
            var curWindow = Window.GetWindow(contextCtrl);
            if (curWindow != null)
            {
                return curWindow.WindowState == WindowState.Minimized;
            }

            // When there is no WPF Window, the process's main window handle from ProcessUtility is
            // checked for being minimized, then the control's own native window for visibility.
            var currentMainWindowHandle = ProcessUtility.GetInstance().GetMainWindowHandle(System.Diagnostics.Process.GetCurrentProcess().Id);

            if (IsIconic(currentMainWindowHandle))
            {
                return true;
            }

            // A control with no presentation source is not on screen, so it counts as out of
            // sight.
            HwndSource currentHwndSource = (HwndSource)PresentationSource.FromVisual(contextCtrl);
            if (currentHwndSource == null)
            {
                return true;
            }

            IntPtr currentMainWindowHandle2 = currentHwndSource.Handle;

            if (!IsWindowVisible(currentMainWindowHandle2))
            {
                return true;
            }
            return false;
        }

        public static void ShowMainWindow(Control contextCtrl)
        {
            if (contextCtrl == null)
            {
                return;
            }

            if (contextCtrl != null)
            {
                // A control inside a WPF Window is restored by setting the window state to Normal,
                // and the method returns without touching native windows.
                var curWindow = Window.GetWindow(contextCtrl);
                if (curWindow != null)
                {
                    curWindow.WindowState = WindowState.Normal;
                    return;
                }
            }

            var currentMainWindowHandle = ProcessUtility.GetInstance().GetMainWindowHandle(System.Diagnostics.Process.GetCurrentProcess().Id);

            if (IsIconic(currentMainWindowHandle))
            {
                // 1 is the SW_SHOWNORMAL value declared above, which restores the minimized main
                // window.
                ShowWindow(currentMainWindowHandle, 1);
            }

            HwndSource currentHwndSource = (HwndSource)PresentationSource.FromVisual(contextCtrl);
            if (currentHwndSource == null)
            {
                return;
            }

            IntPtr currentMainWindowHandle2 = currentHwndSource.Handle;

            // If the control's native window is still hidden after that, the host is asked through
            // the ToggleHostFrame event to show its frame; nothing is raised when no handler is
            // attached.
            if ((!IsWindowVisible(currentMainWindowHandle2)) && (AddonEventManager.ToggleHostFrame != null))
            {
                AddonEventManager.ToggleHostFrame(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hides the pop-up first. Only linked-file updates have an accept action, and they pass
        /// true to the panel's delegate; other types are just closed.
        /// </summary>
        public static void AcceptNotification(ActionItemsDataBindingDecorator notification)
        {
            if (notification == null)
            {
                return;
            }

            //close current notification
            SMKNotifier.GetInstance().ForceHidden();
            switch (notification.Type)
            {
                case NotificationType.LinkedFileUpdate:
                    if (NotificationPanel.linkedFileUpdateDel != null)
                    {
                        NotificationPanel.linkedFileUpdateDel(notification.ElementId, notification.FileId, true);
                    }
                    break;
            }
        }
        /// <summary>
        /// Expects a List&lt;object&gt; holding the notification at index 0 and a
        /// NotificationDissmissType at index 1. A null notification returns before anything is
        /// hidden or sent.
        /// </summary>
        public static void DismissNotification(object parameter)
        {
            var parameters = parameter as List<object>;
            var notification = parameters[0] as ActionItemsDataBindingDecorator;
            var dismissType = (NotificationDissmissType)parameters[1];

            var userCache = MonkeyDataCacheManager.GetNotificationDataCache(UserService.GetCurrentUserId());
            var actionItems = userCache.ActionItems;
            if (notification == null)
            {
                return;
            }
            //close current notification
            SMKNotifier.GetInstance().ForceHidden();
            var type = notification.Type;
            switch (dismissType)
            {
                // Current: a linked-file update is declined locally by passing false to the
                // panel's delegate, while any other type is dismissed on the server by its single
                // id.
                case NotificationDissmissType.Current:
                    switch (type)
                    {
                        case NotificationType.LinkedFileUpdate:
                            if (NotificationPanel.linkedFileUpdateDel != null)
                            {
                                NotificationPanel.linkedFileUpdateDel(notification.ElementId, notification.FileId, false);
                            }
                            break;
                        default:
                            RestfulAPI.DismissNotifications(notification.FromId, new[] { notification.NotificationId });
                            break;
                    }
                    break;
                // Type and All build their id lists from the cached action items, not from the
                // server, and both send them under the clicked notification's FromId.
                case NotificationDissmissType.Type:
                    var actionItemIdList = actionItems.Where(n => (n.Type == notification.Type)).Select(n => (n.NotificationId));
                    RestfulAPI.DismissNotifications(notification.FromId, actionItemIdList.ToList());
                    break;
                case NotificationDissmissType.All:
                    var ids = actionItems.Select(n => (n.NotificationId));
                    RestfulAPI.DismissNotifications(notification.FromId, ids.ToList());

                    break;
            }
        }
        #endregion

        public static string SelectFileForSending(string filterStr, DependencyObject parent)
        {
            string localFilePath = string.Empty;

            // Returns an empty string when the dialog is cancelled or the file fails validation;
            // in the second case an error box is shown over parent first.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = filterStr;

            if (dlg.ShowDialog() != true) return localFilePath;

            string msg = string.Empty;
            if (!IsFileValidForSending(dlg.FileName, ref msg))
            {
                SmartMonkeyMessageBox.ShowErrorMessage(msg, parent);
                return localFilePath;
            }             

            localFilePath = dlg.FileName;
            return localFilePath;
        }

        /// <summary>
        /// 由类文本(<x>)解析超链接
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static Paragraph GenerateTextWithHyperlink(string message)
        {
            // Returns null for empty input or when the root element is not message, so callers
            // must handle a missing paragraph.
            if (string.IsNullOrEmpty(message))
            {
                return null;
            }
            var result = new Paragraph();
            try
            {
                var doc = Autodesk.SmartMonkey.Utility.XmlHelper.LoadXmlSafely(message);
                var messageNode = doc.SelectSingleNode("/message");
                if (messageNode == null)
                {
                    return null;
                }
                var arrNodes = messageNode.ChildNodes;
                for (int i = 0; i < arrNodes.Count; i++)
                {
                    var node = arrNodes[i];
                    // Only direct text nodes and <a> elements are rendered; any other child, such
                    // as another element or a CDATA section, is dropped.
                    if (node.NodeType == XmlNodeType.Text)
                    {
                        var text = new Run(node.InnerText);
                        result.Inlines.Add(text);
                    }
                    else if (node.Name == "a")
                    {
                        var text = new Run(node.InnerText);
                        var hyperlink = new Hyperlink(text);
                        var attributes = node.Attributes;
                        // A missing href attribute, or an empty or relative value, makes this or
                        // the Uri constructor throw, which sends the whole message to the
                        // plain-text fallback below.
                        var hrefValue = attributes != null ? attributes.GetNamedItem("href").Value : string.Empty;
                        hyperlink.NavigateUri = new Uri(hrefValue);
                        hyperlink.RequestNavigate += Hyperlink_RequestNavigate;

                        result.Inlines.Add(hyperlink);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(UIUtility), ex.ToString(), ex);
                //如果有异常则返回原文本
                result.Inlines.Clear();
                result.Inlines.Add(new Run(message));
                return result;
            }
        }

        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Only absolute http, https and mailto links are passed to the shell; any other
            // scheme, or a relative or missing URI, is ignored.
            if (e.Uri == null || !e.Uri.IsAbsoluteUri
                || (e.Uri.Scheme != Uri.UriSchemeHttp && e.Uri.Scheme != Uri.UriSchemeHttps && e.Uri.Scheme != Uri.UriSchemeMailto))
            {
                return;
            }
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        }

        /// <summary>
        /// Removes every character that Path.GetInvalidFileNameChars reports; for example
        /// "a:b?.txt" becomes "ab.txt". Null or empty input gives an empty string.
        /// </summary>
        private static string RemoveInvalidCharacterFromFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            var downloadFileName = fileName;
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            foreach (var invalidChar in invalidFileNameChars)
            {
                if (downloadFileName.Contains(invalidChar))
                {
                    downloadFileName = downloadFileName.Replace(invalidChar.ToString(), string.Empty);
                }
            }

            return downloadFileName;
        }

        private static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point w32Mouse = new Win32Point();
            GetCursorPos(ref w32Mouse);
            // PointFromScreen turns screen pixels into the visual's own coordinates; the visual
            // must be connected to a presentation source.
            return relativeTo.PointFromScreen(new Point(w32Mouse.X, w32Mouse.Y));
        }

        private static bool IsRestrictedFileExtension(string filePath)
        {
            // A null list from CommonUtilities means nothing is restricted.
            var restrictedExtensions = CommonUtilities.GetRestrictedFileExtensions();

            if (restrictedExtensions == null)
            {
                return false;
            }
            // The extension is compared in lowercase and includes the dot, so "Setup.EXE" is
            // checked as ".exe".
            var extension = Path.GetExtension(filePath).ToLower();

            return restrictedExtensions.Contains(extension);
        }

        public static bool IsFileValidForSending(string fileName, ref string errorMsg)
        {
            bool isValid = false;

            // A null, empty or missing path reports the same invalid-extension message as a
            // restricted file.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                errorMsg = SMKResources.Resources.InvalidFileExtensionForSending;
                return isValid;
            }

            FileInfo fi = new FileInfo(fileName);

            if (fi == null) return isValid;

            // Checks run in order: restricted extension, then empty file, then size, so a
            // restricted empty file reports the extension error.
            if (UIUtility.IsRestrictedFileExtension(fi.FullName))
            {
                errorMsg = SMKResources.Resources.InvalidFileExtensionForSending;
                return isValid;
            }
            else if (fi.Length <= 0)
            {
                errorMsg = SMKResources.Resources.FailedToSendZeroFile;
                return isValid;
            }
            else if (fi.Length > 20971520L)
            {
                errorMsg = string.Format(SMKResources.Resources.FailedToSendLargeFile, 20);
                return isValid;
            }

            isValid = true;
            return isValid;
        }

        public static bool IsMessageTooLong(string message)
        {
            // Counts UTF-16 characters; exactly 1000 is still allowed, 1001 is too long.
            return message.Count() > 1000 ? true : false;
        }
    }
}
