
/*
 * An event class with no members of its own; EventBase, given this class and StartSearchEventArgs,
 * supplies all its behavior.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class StartSearchEvent : EventBase<StartSearchEvent, StartSearchEventArgs>
    {
    }
}
