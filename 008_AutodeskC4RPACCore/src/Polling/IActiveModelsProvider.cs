/*
 * Contract that tracks active models: added from activity info, removed or flushed by Guid, listed
 * as Guids, with suspendable event listening.
 */
using System;
using System.Collections.Generic;
using Autodesk.C4R.PAC.Core.Polling.EventSources;

namespace Autodesk.C4R.PAC.Core.Polling
{
    public interface IActiveModelsProvider
    {
        void AddModel(ActivityModelInfo activityModelInfo);
        void RemoveModel(Guid modelGuid);
        List<Guid> GetActiveModels();
        void FlushModelActivity(Guid modelGuid);
        void SuspendEventListening();
        void ResumeEventsListening();
    }
}
