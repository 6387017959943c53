using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.ViewModels;

namespace Autodesk.UserControls
{
    /// <summary>
    /// The conversation area: the recent chats beside the talk page of the conversation a chat event opens. A
    /// chat event that doesn't open its page adds its new messages to that conversation's unread count. A sign-out
    /// hides the talk page and forgets its conversations, so the next user sees none of them.
    /// </summary>
    public partial class MultiTalkPage : UserControl
    {
        public MultiTalkPage()
        {
            // Subscribed before the talk page is made, so a chat event opens its conversation before the talk page
            // looks whether that is the one it shows.
            ChatEvent.Instance.Subscribe(OnChatEvent);
            DeleteTalkEvent.Instance.Subscribe(OnDeleteTalk);
            SignOutEvent.Instance.Subscribe(OnSignOut);

            InitializeComponent();
        }

        private bool IsShowing(IConversation conversation)
        {
            return talkPage.Visibility == Visibility.Visible && talkPage.Talker != null && conversation.Equals(talkPage.Talker.TalkTarget);
        }

        private void OnChatEvent(ChatEventArgs arg)
        {
            // No chat with yourself
            if (arg == null || arg.Conversation == null || arg.Conversation.Id == UserService.GetCurrentUserId())
            {
                return;
            }

            if (arg.ShouldActivateTalkPage)
            {
                talkPage.SetTalkObject(TalkPageViewModelCache.GetTalkTarget(arg.Conversation));
                talkPage.Visibility = Visibility.Visible;
            }
            else if (arg.NewMessageCount > 0 && !(IsVisible && IsShowing(arg.Conversation)))
            {
                UnreadMessageCache unreadMessages = MonkeyDataCacheManager.GetUnreadMessageCache(UserService.GetCurrentUserId());
                unreadMessages[arg.Conversation.Id] += arg.NewMessageCount;
            }
        }

        private void OnDeleteTalk(DeleteTalkEventArgs arg)
        {
            if (arg == null || arg.Conversation == null)
            {
                return;
            }

            if (IsShowing(arg.Conversation))
            {
                talkPage.Visibility = Visibility.Collapsed;
            }
            TalkPageViewModelCache.RemoveTalkTarget(arg.Conversation);
        }

        private void OnSignOut(SignOutEventArgs arg)
        {
            talkPage.Visibility = Visibility.Collapsed;
            talkPage.Talker = null;
            TalkPageViewModelCache.Clear();
        }
    }
}
