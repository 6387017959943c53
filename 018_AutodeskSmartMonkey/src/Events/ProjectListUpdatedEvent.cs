/*
 * Reports project ids that were added or removed; the constructor creates both lists empty, so
 * handlers can iterate them without null checks unless a publisher replaces them.
 */
namespace Autodesk.SmartMonkey.Events
{
    using System.Collections.Generic;

    public class ProjectListUpdatedEventArgs
    {
        public List<string> NewAddedProjects { get; set; }
        public List<string> RemovedProjects { get; set; }

        public ProjectListUpdatedEventArgs()
        {
            NewAddedProjects = new List<string>();
            RemovedProjects = new List<string>();
        }
    }

    public class ProjectListUpdatedEvent : EventBase<ProjectListUpdatedEvent, ProjectListUpdatedEventArgs>
    {
    }
}
