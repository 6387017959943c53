/*
 * Contract for a model activity source: models are added, removed or flushed by Guid, statuses
 * read, and listening suspended or resumed.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
    public interface IModelActivityEventSource
    {
        void AddModel(ActivityModelInfo activityModelInfo);
        void RemoveModel(Guid modelGuid);
        List<ModelPollingStatus> GetModelStatuses();
        void FlushModelActivity(Guid modelGuid);
        void ResumeEventsListening();
        void SuspendEventListening();
    }
}
