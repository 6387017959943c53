/*
 * A payload for DeleteTalkEvent that carries one conversation, which the constructor leaves null
 * until a caller sets it.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class DeleteTalkEventArgs
    {
        public DeleteTalkEventArgs()
        {
            Conversation = null;
        }

        public Autodesk.SmartMonkey.ViewModels.IConversation Conversation { get; set; }
    }
}
