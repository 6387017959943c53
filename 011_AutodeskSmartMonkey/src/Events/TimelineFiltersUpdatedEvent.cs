
namespace Autodesk.SmartMonkey.Events
{
    /// <summary>
    /// Timeline filters updated event
    /// </summary>
    public class TimelineFiltersUpdatedEvent : EventBase<TimelineFiltersUpdatedEvent, TimelineFiltersUpdatedEventArgs>
    {
    }
}
