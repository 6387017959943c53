/*
 * Declares an event type over EventBase whose payload pairs a VersionUpdateType with a
 * ClientVersionControlDTO describing the version.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;

namespace Autodesk.SmartMonkey.Events
{
    public class VersionUpdateEventArgs
    {
        public VersionUpdateType Type { get; set; }
        public ClientVersionControlDTO VersionDetail { get; set; }
    }

    public class VersionUpdateEvent : EventBase<VersionUpdateEvent, VersionUpdateEventArgs>
    {

    }
}
