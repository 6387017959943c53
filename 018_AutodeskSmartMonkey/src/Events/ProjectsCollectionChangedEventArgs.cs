/*
 * Carries a set of project ids, with duplicates collapsed by the HashSet.
 */
namespace Autodesk.SmartMonkey.Events
{
    using System.Collections.Generic;
    
    public class ProjectsCollectionChangedEventArgs
    {
        public HashSet<string> ProjectIds { get; set; }
    }
}
