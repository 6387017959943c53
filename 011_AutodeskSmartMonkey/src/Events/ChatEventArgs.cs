/*
 * A payload for ChatEvent that names a conversation and chat options. The constructor sets the
 * defaults: no conversation, activate the talk page, not a video chat, and zero new messages.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class ChatEventArgs
    {
        public ChatEventArgs()
        {
            Conversation = null;
            ShouldActivateTalkPage = true;
            IsVideoChat = false;
            NewMessageCount = 0;
        }

        public Autodesk.SmartMonkey.ViewModels.IConversation Conversation { get; set; }

        public bool ShouldActivateTalkPage { get; set; }

        public bool IsVideoChat { get; set; }

        public int NewMessageCount { get; set; }
    }
}
