/*
 * A payload for NewMessageEvent that carries one conversation, which the constructor leaves null
 * until a caller sets it.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class NewMessageEventArgs
    {
        public NewMessageEventArgs()
        {
            Conversation = null;
        }

        public Autodesk.SmartMonkey.ViewModels.IConversation Conversation { get; set; }
    }
}
