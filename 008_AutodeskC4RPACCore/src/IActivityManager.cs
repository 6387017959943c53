using System;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Manages activity published by PAC.
    /// </summary>
    public interface IActivityManager : IObservable<ActivityInfo>
    {
        /// <summary>
        /// Unregisters model id from activity manager, typically performs cleanup operation like flushing memontum bread crumb.
        /// </summary>
        /// <param name="modelId">Model id to remove.</param>
        void RemoveExpiredModel(string modelId);
        /// <summary>
        /// Updates memontum bread crumb for given activity.
        /// </summary>
        /// <param name="activity">Activity to process.</param>
        void UpdateBreadCrumb(ActivityInfo activity);
        /// <summary>
        /// Updates settings for memontum.
        /// </summary>
        /// <param name="activityInfo"></param>
        void ActivityStatus(ActivityInfo activityInfo);
    }
}
