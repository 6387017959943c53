
/*
 * An event class with no members of its own; EventBase, given this class and DeleteTalkEventArgs,
 * supplies all its behavior.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class DeleteTalkEvent : EventBase<DeleteTalkEvent, DeleteTalkEventArgs>
    {
    }
}
