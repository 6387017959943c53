/*
 * Reports, as string lists, which models of one project were added, removed or renamed, published
 * through the event base.
 */
namespace Autodesk.SmartMonkey.Events
{
    using System.Collections.Generic;

    public class ModelListUpdatedEventArgs
    {
        public List<string> Added { get; set; }
        public List<string> Removed { get; set; }
        public List<string> Renamed { get; set; }

        public string ProjectId { get; set; }

        /// <summary>
        /// Null lists count as empty: true only when at least one list has an entry.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return (Added != null && Added.Count > 0) || (Removed != null && Removed.Count > 0) || (Renamed != null && Renamed.Count > 0);
            }
        }
    }

    public class ModelListUpdatedEvent : EventBase<ModelListUpdatedEvent, ModelListUpdatedEventArgs>
    {
    }
}
