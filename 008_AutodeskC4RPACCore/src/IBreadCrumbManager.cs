using System.Collections.Generic;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Manages activities kept in memontum bread crumb.
    /// </summary>
    public interface IBreadCrumbManager
    {
        /// <summary>
        /// Reads memontum bread crumb.
        /// </summary>
        /// <returns>True if succeeds.</returns>
        bool TryRead(out Queue<ActivityInfo> persistedActivities);
        /// <summary>
        /// Updates memontum bread crumb.
        /// </summary>
        /// <param name="persistedActivities">Activities to save.</param>
        void Write(Queue<ActivityInfo> persistedActivities);
    }
}
