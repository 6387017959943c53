/*
 * Reports each tracked model as having events once a fixed hour has passed since it was added or
 * last flushed. Suspend and resume do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
    public class DefaultModelActivityEventSource : IModelActivityEventSource
    {
        private readonly ConcurrentDictionary<Guid, DateTime> _modelsActivityMap;
        private readonly TimeSpan _defaultPeriod = TimeSpan.FromHours(1);

        public DefaultModelActivityEventSource()
        {
            _modelsActivityMap = new ConcurrentDictionary<Guid, DateTime>();
        }

        public void AddModel(ActivityModelInfo activityModelInfo)
        {
            Check.IsNotNull(activityModelInfo, nameof(activityModelInfo));
            // Models start at the current time, so a model first reports EventsPresent one hour
            // after it is added. A duplicate add keeps the original time.
            _modelsActivityMap.TryAdd(activityModelInfo.ModelId, DateTime.UtcNow);
        }

        public void RemoveModel(Guid modelGuid)
        {
            _modelsActivityMap.TryRemove(modelGuid, out _);
        }

        public List<ModelPollingStatus> GetModelStatuses()
        {
            return _modelsActivityMap.Select(item =>
            {
                // Example: a model last stamped at 09:00 is EventsAbsent until 10:00 and
                // EventsPresent from then until its next flush.
                return new ModelPollingStatus()
                {
                    ModelGuid = item.Key,
                    PollingStatus = DateTime.UtcNow >= item.Value.Add(_defaultPeriod) ? PollingStatus.EventsPresent : PollingStatus.EventsAbsent
                };
            }).ToList();
        }

        public void FlushModelActivity(Guid modelGuid)
        {
            // The indexer both adds and overwrites, so flushing an unknown or removed model
            // registers it here, unlike in the adjustable-interval source.
            _modelsActivityMap[modelGuid] = DateTime.UtcNow;
        }

        public void ResumeEventsListening()
        {
        }

        public void SuspendEventListening()
        {
        }
    }
}
