/*
 * Announces the id of the newly active central model through the shared event base.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class ActiveModelChangedEventArgs
    {
        public string ActiveCentralModelId { get; set; }
    }

    public class ActiveModelChangedEvent : EventBase<ActiveModelChangedEvent, ActiveModelChangedEventArgs>
    {
    }
}
