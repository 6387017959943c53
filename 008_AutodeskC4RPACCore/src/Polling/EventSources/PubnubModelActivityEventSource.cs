/*
 * Tracks the models to watch for activity and keeps each one's polling status in step with its
 * Pubnub subscription. A timer retries Initialize of the notification client, first after 5
 * seconds and then every 60, until the user is signed in and it succeeds; it then subscribes every
 * tracked model. Models added later subscribe at once, with one extra attempt 20 minutes later if
 * that fails. Status moves from NotSubscribed to EventsAbsent on subscribe, to EventsPresent when
 * the client reports a finished swc, and back to EventsAbsent on flush.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource;
using Autodesk.Extensions;
using Autodesk.Extensions.Collections;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
    public class PubnubModelActivityEventSource : IModelActivityEventSource
    {
        #region Private field

        private readonly IPubnubNotificationClient _pubnubNotificationClient;
        private readonly ILog _logger;
        /// <summary>
        /// Keyed by model guid. An entry's status is the only part that changes after it is added.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ModelStatusAndInfo> _modelsMap;
        private readonly IPacAuth _pacAuth;
        private const int TimerInitFirstDelaySec = 5;     // first delay 5 seconds for retry intialization
        private const int TimerInitNextDelaySec = 60;     // next delays 60 seconds for retry intialization
        private const int SubscribeRetryIntervalMin = 20; // 20 min retry timeout
        /// <summary>
        /// Volatile because the timer sets it on a thread-pool thread, while callers of AddModel
        /// and ResumeEventsListening read it.
        /// </summary>
        private volatile bool _isInitializedPubnub;

        private readonly System.Timers.Timer _initializationTimer;
        /// <summary>
        /// Serializes SubscribeModel so that the NotSubscribed check and the status change after
        /// subscribing happen together.
        /// </summary>
        private readonly object _lock = new object();

        private sealed class ModelStatusAndInfo
        {
            public ModelStatusAndInfo(ActivityModelInfo activityModelInfo, PollingStatus pollingStatus)
            {
                ActivityModelInfo = activityModelInfo;
                PollingStatus = pollingStatus;
            }

            public ActivityModelInfo ActivityModelInfo { get; }

            public PollingStatus PollingStatus { get; set; }
        }

        #endregion

        #region Constructor
        public PubnubModelActivityEventSource(ILog logger, IPubnubNotificationClient notificationClient, IPacAuth pacAuth)
        {
            _logger = logger;
            _pubnubNotificationClient = notificationClient;
            _modelsMap = new ConcurrentDictionary<Guid, ModelStatusAndInfo>();
            // The timer starts in the constructor, so initialization attempts begin without any
            // call from the owner.
            _initializationTimer = new System.Timers.Timer { Interval = TimerInitFirstDelaySec * 1000 };
            _initializationTimer.Elapsed += OnInitializationTimerElapsed;
            _initializationTimer.Start();
            _pacAuth = pacAuth;
        }
        #endregion

        #region IModelActivityEventSource implementation
        public void AddModel(ActivityModelInfo activityModelInfo)
        {
            Check.IsNotNull(activityModelInfo, nameof(activityModelInfo));

            _logger.Debug($"Adding model to Pubnub {activityModelInfo.ModelId}");
            var modelMapEntry = new ModelStatusAndInfo(activityModelInfo, PollingStatus.NotSubscribed);
            // A model is recorded even when Pubnub is not yet initialized; the timer subscribes it
            // once initialization succeeds.
            if (_modelsMap.TryAdd(activityModelInfo.ModelId, modelMapEntry))
            {
                if (_isInitializedPubnub)
                {
                    SubscribeModelWithRetry(activityModelInfo);
                }
                else
                {
                    _logger.Warn($"Pubnub is not initialized. Unable to add model {activityModelInfo.ModelId}");
                }
            }
            else
            {
                _logger.Debug($"Skipping adding already tracked model {activityModelInfo.ModelId} to Pubnub strategy");
            }
        }

        public void RemoveModel(Guid modelGuid)
        {
            try
            {
                // Unsubscribe runs only for a tracked model, and its exceptions are logged rather
                // than thrown.
                if (_modelsMap.TryRemove(modelGuid, out _))
                {
                    _pubnubNotificationClient.Unsubscribe(modelGuid);
                    _logger.Info($"Pubnub removed model from list {modelGuid}");
                }
                else
                {
                    _logger.Warn($"Pubnub was unable to remove model from list {modelGuid}");
                }

            }
            catch (Exception e)
            {
                _logger.Error($"Pubnub unable to remove model {modelGuid} : {e.Message}");
            }
        }

        public void FlushModelActivity(Guid modelGuid)
        {
            // Sets a subscribed model back to EventsAbsent after its activity is consumed. A guid
            // that is not tracked makes the indexer throw KeyNotFoundException.
            if (_modelsMap[modelGuid].PollingStatus != PollingStatus.NotSubscribed)
            {
                _modelsMap[modelGuid].PollingStatus = PollingStatus.EventsAbsent;
            }
        }

        public System.Collections.Generic.List<ModelPollingStatus> GetModelStatuses()
        {
            return _modelsMap.Select(item => new ModelPollingStatus
            {
                ModelGuid = item.Key,
                PollingStatus = item.Value.PollingStatus
            }).ToList();
        }

        public void ResumeEventsListening()
        {
            _logger.Debug("Pubnub starting events listening");
            if (_isInitializedPubnub)
            {
                 foreach (var modelStatusAndInfo in _modelsMap.Values)
                 {
                    // SubscribeModel skips models whose status is not NotSubscribed, so only
                    // suspended or never-subscribed models are subscribed again.
                    SubscribeModel(modelStatusAndInfo.ActivityModelInfo);
                 }

                _logger.Info("Pubnub started events listening");
            }
            else
            {
                _logger.Warn("Pubnub is not initialized, unable to start events listening");
            }
        }

        public void SuspendEventListening()
        {
            try
            {
                _pubnubNotificationClient.UnsubscribeAllModels();
                // Every tracked model is marked NotSubscribed so that ResumeEventsListening can
                // subscribe all of them again.
                _modelsMap.Keys.ForEach(x => _modelsMap[x].PollingStatus = PollingStatus.NotSubscribed);
                _logger.Info("Pubnub suspended events listening.");
            }
            catch (Exception e)
            {
                _logger.Error("Pubnub unable to suspend events listening: " + e.Message);
            }
        }
        #endregion

        #region Private methods

        internal void OnInitializationTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer switches to the 60 second delay on the first tick, whatever the outcome.
            _initializationTimer.Interval = TimerInitNextDelaySec * 1000;
            if (!_pacAuth.IsValidLogin())
            {
                _logger.Warn("Pubnub has not been initialized on timer. The user is not signed in");
                return;
            }

            // OnPubNubSwcCompleted is handed to the client as the callback for finished swc
            // reports.
            if (_pubnubNotificationClient.Initialize(OnPubNubSwcCompleted))
            {
                // Once the flag is set, AddModel subscribes directly. The lock and status check in
                // SubscribeModel keep a model added during this loop from being subscribed twice.
                _initializationTimer.Stop();
                _isInitializedPubnub = true;
                _logger.Info($"Pubnub has been initialized on timer. Start subscribing {_modelsMap.Count} models");
                foreach (var modelStatusAndInfo in _modelsMap.Values)
                {
                     SubscribeModel(modelStatusAndInfo.ActivityModelInfo);
                }
            }
            else
            {
                _logger.Warn("Pubnub has not been initialized on timer");
            }
        }

        internal void OnPubNubSwcCompleted(Guid modelGuid)
        {
            // A guid that is not in the map makes the indexer throw KeyNotFoundException.
            _modelsMap[modelGuid].PollingStatus = PollingStatus.EventsPresent;
            _logger.Info($"Received Swc Completed event for model {modelGuid}.");
        }

        private bool SubscribeModel(ActivityModelInfo activityModelInfo)
        {
            try
            {
                lock (_lock)
                {
                    // Only NotSubscribed models are subscribed. A failed subscribe leaves the
                    // status at NotSubscribed, so a later attempt can try again.
                    if (_modelsMap[activityModelInfo.ModelId].PollingStatus == PollingStatus.NotSubscribed)
                    {
                        if (_pubnubNotificationClient.Subscribe(activityModelInfo))
                        {
                            _modelsMap[activityModelInfo.ModelId].PollingStatus = PollingStatus.EventsAbsent;
                            _logger.Info($"Pubnub subscribed to {activityModelInfo.ModelId} model");
                            return true;
                        }

                        _logger.Info($"Pubnub was unable to subscribe on model {activityModelInfo.ModelId}");
                    }
                    else
                    {
                        _logger.Warn($"Pubnub already subscribed to {activityModelInfo.ModelId} model");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, including those from the gateway call inside Subscribe, are logged
                // and reported as false.
                _logger.Error($"Pubnub error at subscribing to {activityModelInfo.ModelId} model: {e.Message}");
            }

            return false;
        }

        private void SubscribeModelWithRetry(ActivityModelInfo activityModelInfo)
        {
            // 20 minutes is 1,200,000 ms, which fits in an int.
            int intervalInMilisecond = (int)TimeSpan.FromMinutes(SubscribeRetryIntervalMin).TotalMilliseconds;
            // AutoReset false makes this a single retry, not a repeating one, and the retry's
            // result is not acted on.
            var subscribeRetryTimer = new System.Timers.Timer
            {
                AutoReset = false,
                Interval = intervalInMilisecond
            };
            subscribeRetryTimer.Elapsed += (_, _) =>
                {
                    _logger.Debug($"One more attempt to subscripe {activityModelInfo.ModelId} to Pubnub");
                    SubscribeModel(activityModelInfo);
                };

            // The retry timer starts only when the immediate attempt fails. The retry itself skips
            // the model if it was subscribed in the meantime.
            if (!SubscribeModel(activityModelInfo))
            {
                subscribeRetryTimer.Start();
            }
        }

        #endregion

    }
}
