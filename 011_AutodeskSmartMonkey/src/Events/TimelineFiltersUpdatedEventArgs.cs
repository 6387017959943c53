using System.Linq;

namespace Autodesk.SmartMonkey.Events
{
    /// <summary>
    /// Timeline filters updated event args
    /// </summary>
    public class TimelineFiltersUpdatedEventArgs
    {
        /// <summary>
        /// Indicates from which user has this event
        /// </summary>
        public string UserId { get; set; }
    }
}
