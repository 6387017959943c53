/*
 * Announces the id of the newly active project through the shared event base.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class ActiveProjectChangedEventArgs
    {
        public string ProjectId { get; set; }
    }

    public class ActiveProjectChangedEvent : EventBase<ActiveProjectChangedEvent, ActiveProjectChangedEventArgs>
    {
    }
}
