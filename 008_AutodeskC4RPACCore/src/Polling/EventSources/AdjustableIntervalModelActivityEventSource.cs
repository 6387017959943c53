/*
 * Reports a model as having events once a per-model interval has passed since its activity was
 * last flushed. The interval comes from an IPollingStatisticsAggregator. A flush restarts the
 * clock for a known model. Removal drops the model both here and in the aggregator. Suspend and
 * resume do nothing.
 */
using Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource;
using Autodesk.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
    public class AdjustableIntervalModelActivityEventSource : IModelActivityEventSource
    {
        private readonly IPollingStatisticsAggregator _pollingStatisticsAggregator;
        private readonly ConcurrentDictionary<Guid, DateTime> _activityUpdates;

        public AdjustableIntervalModelActivityEventSource(IPollingStatisticsAggregator pollingStatisticsAggregator)
        {
            _pollingStatisticsAggregator = pollingStatisticsAggregator;
            _activityUpdates = new ConcurrentDictionary<Guid, DateTime>();
        }

        public void AddModel(ActivityModelInfo activityModelInfo)
        {
            Check.IsNotNull(activityModelInfo, nameof(activityModelInfo));

            // A new model starts at DateTime.MinValue, so with an ordinary interval its first
            // status read gives EventsPresent. Adding a model that is already tracked keeps its
            // stored time.
            _activityUpdates.TryAdd(activityModelInfo.ModelId, default(DateTime));
        }

        public void FlushModelActivity(Guid modelGuid)
        {
            // Unknown models are ignored rather than added, so a flush alone never registers a
            // model here.
            if (_activityUpdates.ContainsKey(modelGuid))
            {
                _activityUpdates[modelGuid] = DateTime.UtcNow;
            }
        }

        public void RemoveModel(Guid modelGuid)
        {
            // The aggregator is told first, so its statistics for the model are dropped as well as
            // the local timestamp.
            _pollingStatisticsAggregator.RemoveModel(modelGuid);
            _activityUpdates.TryRemove(modelGuid, out _);
        }

        public List<ModelPollingStatus> GetModelStatuses()
        {
            // One timestamp serves the whole read, so the aggregator and the comparison see the
            // same instant for every model. Example: a flush at 10:00 with a 15-minute interval
            // gives 10:15. A read at 10:20 yields EventsPresent and one at 10:10 yields
            // EventsAbsent.
            DateTime currentTime = DateTime.UtcNow;
            return _activityUpdates.Select(kv =>
            {
                int modelPollingIntervalMins = _pollingStatisticsAggregator.GetModelPollingIntervalMins(kv.Key, currentTime); // get from statistics
                DateTime modelExpectUpdatesAt = kv.Value.AddMinutes(modelPollingIntervalMins); 

                return new ModelPollingStatus() 
                {
                     ModelGuid = kv.Key,
                     PollingStatus = currentTime >= modelExpectUpdatesAt ? PollingStatus.EventsPresent : PollingStatus.EventsAbsent
                };
            }).ToList();
        }

        public void ResumeEventsListening()
        {
            
        }

        public void SuspendEventListening()
        {
        }
    }
}
