/*
 * Declares an event type over EventBase whose payload is ProjectsCollectionChangedEventArgs.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;

namespace Autodesk.SmartMonkey.Events
{
    public class ProjectsCollectionChangedEvent : EventBase<ProjectsCollectionChangedEvent, ProjectsCollectionChangedEventArgs>
    {

    }
}
