/*
 * Tracks which models need polling by combining three model activity event sources, resolved from
 * the container under the names pubnub, default and statistic. Add, remove, flush, suspend and
 * resume calls go to all three sources, except that a model with a version URN is added only to
 * the default source. GetActiveModels reads each source's statuses and merges them. The pubnub
 * subscription state of a model decides which of the other two sources counts for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Polling.EventSources;
using Autodesk.Extensions;
using Unity;

namespace Autodesk.C4R.PAC.Core.Polling
{
    public class ActiveModelsProvider : IActiveModelsProvider
    {
        private readonly IModelActivityEventSource _pubnubEventSource;
        private readonly IModelActivityEventSource _defaultEventSource;
        private readonly IModelActivityEventSource _statisticsEventSource;
        private readonly List<IModelActivityEventSource> _modelActivityEventSources;
        private readonly ILog _logger;
        private const string PubNubEventSourceName = "pubnub";
        private const string DefaultEventSourceName = "default";
        private const string StatisticEventSourceName = "statistic";

        /// <summary>
        /// Each of the three names must have an IModelActivityEventSource registered in the
        /// container. The list fixes the order in which every fan-out call below reaches the
        /// sources: pubnub, then default, then statistic.
        /// </summary>
        public ActiveModelsProvider(IExecutionContext context)
        {
            Check.IsNotNull(context, "context");

            _pubnubEventSource = context.Container.Resolve<IModelActivityEventSource>(PubNubEventSourceName);
            _defaultEventSource = context.Container.Resolve<IModelActivityEventSource>(DefaultEventSourceName);
            _statisticsEventSource = context.Container.Resolve<IModelActivityEventSource>(StatisticEventSourceName);
            _modelActivityEventSources = new List<IModelActivityEventSource>() { _pubnubEventSource, _defaultEventSource, _statisticsEventSource };
            _logger = context.GetLogger();
            foreach (var eventSource in _modelActivityEventSources)
            {
                _logger.Debug($"Added {eventSource.GetType().Name} to Polling Strategy"); 
            }
        }

        public void AddModel(ActivityModelInfo activityModelInfo)
        {
            Check.IsNotNull(activityModelInfo, nameof(activityModelInfo));

            // A model with a non-empty version URN is never given to the pubnub or statistic
            // sources. Only the default source can report it, and the merge in GetActiveModels
            // lets that status through.
            if(!string.IsNullOrEmpty(activityModelInfo.VersionUrn))
            {
                _defaultEventSource.AddModel(activityModelInfo);
                _logger.Info($"Model {activityModelInfo.ModelId} is a controlled link and is checked for updates every default interval");
                return;
            }

            // A model without a version URN is registered with all three sources, in list order.
            foreach(var activitySource in _modelActivityEventSources)
            {
                activitySource.AddModel(activityModelInfo);
            }
        }

        public void RemoveModel(Guid modelGuid)
        {
            // Removal is sent to every source, even one that never received the model, such as
            // pubnub for a model with a version URN.
            foreach (var activitySource in _modelActivityEventSources)
            {
                activitySource.RemoveModel(modelGuid);
            }
        }

        public void FlushModelActivity(Guid modelGuid)
        {
            foreach (var activitySource in _modelActivityEventSources)
            {
                activitySource.FlushModelActivity(modelGuid);
            }
        }

        public void ResumeEventsListening()
        {
            foreach (var activitySource in _modelActivityEventSources)
            {
                activitySource.ResumeEventsListening();
            }
        }

        public void SuspendEventListening()
        {
            foreach (var activitySource in _modelActivityEventSources)
            {
                activitySource.SuspendEventListening();
            }
        }

        public List<Guid> GetActiveModels()
        {
            // Each source's statuses are read once, so each source's part of the merge comes from
            // a single snapshot.
            var pubnubStatuses = _pubnubEventSource.GetModelStatuses();
            var pubnubActiveModels = pubnubStatuses.Where(m => m.PollingStatus == PollingStatus.EventsPresent)
                                                   .Select(m => m.ModelGuid)
                                                   .ToList();
            var pubnubNotActiveModels = pubnubStatuses.Where(m => m.PollingStatus == PollingStatus.EventsAbsent)
                                                      .Select(m => m.ModelGuid)
                                                      .ToList();
            // NotSubscribed means the live channel is not tracking the model. This list decides
            // which fallback applies: the default source for models outside it, the statistic
            // source for models inside it.
            var pubnubDisconnectedModels = pubnubStatuses.Where(m => m.PollingStatus == PollingStatus.NotSubscribed)
                                                         .Select(m => m.ModelGuid)
                                                         .ToList();

            // Leaving out models not subscribed keeps the hourly fallback to models subscribed but
            // quiet and to those the live channel never tracks (controlled links).
            var defaultModelsWithActivityPresent = _defaultEventSource.GetModelStatuses().Where(m => m.PollingStatus == PollingStatus.EventsPresent)
                                                                                         .Select(m => m.ModelGuid)
                                                                                         .Except(pubnubDisconnectedModels)
                                                                                         .ToList();
            // The statistic source counts only for models that pubnub reports as NotSubscribed. It
            // replaces the live channel exactly when that channel is not tracking the model.
            // Intersect, like Except above, also drops duplicate guids.
            var statisticEventSourceActiveModels = _statisticsEventSource.GetModelStatuses().Where(m => m.PollingStatus == PollingStatus.EventsPresent)
                                                                                         .Select(m => m.ModelGuid)
                                                                                         .Intersect(pubnubDisconnectedModels)
                                                                                         .ToList();

            // Example: A has pubnub EventsPresent. B has pubnub NotSubscribed, with default and
            // statistic both EventsPresent. C has pubnub EventsAbsent and default EventsPresent.
            // The result is [A, C, B]. Distinct removes a model reported by more than one list.
            return pubnubActiveModels.Concat(defaultModelsWithActivityPresent)
                                     .Concat(statisticEventSourceActiveModels)
                                     .Distinct()
                                     .ToList();
        }
    }
}
