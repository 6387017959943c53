using Autodesk.SmartMonkey.Contract.DataContracts;
using Microsoft.Practices.Prism.PubSubEvents;

namespace Autodesk.SmartMonkey.Events
{
    /// <summary>
    /// Prism event published when the project list changes; carries
    /// ProjectsCollectionChangedEventArgs.
    /// </summary>
    public class ProjectsCollectionChangedEvent : EventBase<ProjectsCollectionChangedEvent, ProjectsCollectionChangedEventArgs>
    {

    }
}
