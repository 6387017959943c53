
/*
 * An event class with no members of its own; EventBase, given this class and
 * GotoTimeLineEventArgs, supplies all its behavior.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class GotoTimeLineEvent : EventBase<GotoTimeLineEvent, GotoTimeLineEventArgs>
    {
    }
}
