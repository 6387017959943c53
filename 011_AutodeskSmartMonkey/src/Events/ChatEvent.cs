
/*
 * An event class with no members of its own; EventBase, given this class and ChatEventArgs,
 * supplies all its behavior.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class ChatEvent : EventBase<ChatEvent, ChatEventArgs>
    {
    }
}
