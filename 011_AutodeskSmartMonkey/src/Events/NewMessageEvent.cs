
/*
 * An event class with no members of its own; EventBase, given this class and NewMessageEventArgs,
 * supplies all its behavior.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class NewMessageEvent : EventBase<NewMessageEvent, NewMessageEventArgs>
    {
    }
}
