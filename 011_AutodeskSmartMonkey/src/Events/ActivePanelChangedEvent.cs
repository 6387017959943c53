
/*
 * An event class with no members of its own; EventBase, given this class and
 * ActivePanelChangedEventArgs, supplies all its behavior.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class ActivePanelChangedEvent : EventBase<ActivePanelChangedEvent, ActivePanelChangedEventArgs>
    {
    }
}
