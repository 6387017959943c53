/*
 * Keeps the local cache of models open in the host up to date by polling on a timer. Models enter
 * through valid Touch events, including those replayed from the breadcrumb file when Execute
 * starts, and are recorded both in _modelActivityMap and in the active-models provider. They leave
 * when the cache manager removes them or when they drop out of the breadcrumb. Unless polling is
 * paused or a previous tick is still running, each tick waits a random delay, checks the login
 * state (switching event listening when it changes) and asks the polling fetcher for new streams
 * for every active model it has activity info for. Execute must run first, because it attaches and
 * starts the timer.
 */
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Polling;
using Autodesk.C4R.PAC.Core.Polling.EventSources;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.Extensions.Mocking;
using Autodesk.Http;
using Autodesk.Revit.RS.Common.Client.Helper;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Timers;
using System.IO.Abstractions;

namespace Autodesk.C4R.PAC.Core
{
    public class PollingStrategy : AbstractStrategy
    {
        /// <summary>
        /// Keyed by model GUID; supplies the project, region and link information ProcessModel
        /// needs for each id the provider reports as active.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ActivityInfo> _modelActivityMap;
        private readonly ISettingsManager _settingsManager;
        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// Acts as a non-blocking gate: it is created signalled, taken by a tick with WaitOne(0)
        /// and set again in that tick's finally block, so overlapping ticks return instead of
        /// queueing.
        /// </summary>
        private readonly System.Threading.AutoResetEvent _timerElapsedHandlingEvent;

        private readonly IPollingFetcher _pollingFetcher;
        private readonly IActiveModelsProvider _activeModelsProvider;
        private readonly IPacAuth _pacAuth;

        private string _prevLoggedInUser = String.Empty;
        private readonly ICacheManager _cacheManager;
        /// <summary>
        /// Last observed login state; together with _prevLoggedInUser it lets CheckLoginState act
        /// only on changes.
        /// </summary>
        private bool _isLoggedInFlag = false;
        private readonly ILog _logger;
        private readonly IBreadCrumbManager _breadCrumb;
        private readonly IFileSystem _fileSystem;
        private readonly IRandom _random;
        private bool _isDisposed;


        public PollingStrategy(ILog logger, IActiveModelsProvider activeModelsProvider, IPollingFetcher pollingFetcher, 
            IPacAuth pacAuth, IActivityManager activityManager, ICacheManager cacheManager, ISettingsManager settingsManager, IBreadCrumbManager breadCrumb, 
            IFileSystem fileSystem, IRandom random)
            : base(activityManager)
        {
            _logger = logger;
            _settingsManager = settingsManager;
            _activeModelsProvider = activeModelsProvider;
            _pollingFetcher = pollingFetcher;
            _modelActivityMap = new ConcurrentDictionary<Guid, ActivityInfo>();
            _timerElapsedHandlingEvent = new System.Threading.AutoResetEvent(true);
            _pacAuth = pacAuth;
            _cacheManager = cacheManager;
            _breadCrumb = breadCrumb;
            IsPaused = false;
            // Models removed by the cache manager are dropped from polling without deleting files,
            // since deleteModelFiles defaults to false.
            _cacheManager.OnRemoveModelEventHandler += (sender, modelId) => OnModelRemoved(modelId);
            // The setting is in seconds and is converted to milliseconds, so 60 gives 60000;
            // System.Timers.Timer throws ArgumentException if the result is zero or negative.
            _timer = new System.Timers.Timer
            {
                Interval = _settingsManager.PollFrequencySec * 1000
            };
            _fileSystem = fileSystem;
            _random = random;
        }

        public override void Execute()
        {
            // Seed the initial model queue
            try
            {
                // Each breadcrumb entry is replayed through OnNext, so only valid Touch events are
                // enqueued; a failed read is only logged, and polling still starts.
                if (_breadCrumb.TryRead(out var bc))
                    ConsumeBreadcrumb(bc);
                else
                    _logger.Info("Executing Polling Strategy: unable to read the breadbrumb file.");

            }
            catch (Exception e)
            {
                _logger.Error("Failed to seed model queue from breadcrumb.", e);
            }
            // The first tick comes one interval after Start.
            _timer.Elapsed += OnPollTimerElapsed;
            _timer.Start();
        }

        public override void OnNext(ActivityInfo value)
        {
            if (value == null)
            {
                _logger.Error("Received null event from Revit.", new ArgumentNullException(nameof(value)));
                return;
            }
            try
            {
                // We want to handle 'touch' events, but these are also generated when LWDB (links) are opened and writing data which causes extra file I/O
                // hence the additional check
                if (value.Activity == Activity.Touch && IsValidTouchActivity(value))
                {
                    EnqueueModel(value);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to handle '{value.Activity}' event from Revit.", e);
            }
        }

        public override void Pause()
        {
            // Pausing does not stop the timer: ticks return at their start and the loop stops
            // between models, while a fetch already in progress runs to completion.
            _isPaused = true;
        }

        public override void Resume()
        {
            _isPaused = false;
        }

        public bool IsPaused
        {
            get => _isPaused;
            private set => _isPaused = value;
        }

        internal void OnPollTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that finds the gate taken returns at once; every path after a successful
            // WaitOne reaches the finally that releases the gate.
            if (IsPaused || !_timerElapsedHandlingEvent.WaitOne(0))
                return;
            try
            {
                // The delay runs while the gate is held, so ticks that arrive during it are
                // skipped.
                RandomDelay();
                if (!CheckLoginState())
                {
                    _logger.Debug("The user is signed out. Unable to poll models");
                    return;
                }
                var activeModels = _activeModelsProvider.GetActiveModels();
                foreach (var modelId in activeModels)
                {
                    if (IsPaused)
                        return;
                    if (_modelActivityMap.TryGetValue(modelId, out ActivityInfo model))
                    {
                        // The provider's recorded activity for the model is flushed before its
                        // streams are fetched.
                        _activeModelsProvider.FlushModelActivity(modelId);
                        ProcessModel(model);
                    }
                    else
                        _logger.Warn($"Unable to find model {modelId} in map");
                }
            }
            catch (Exception ex)
            {
                // An exception from one model ends the whole tick, and the remaining models wait
                // for the next one.
                _logger.Error($"Unable to process model: {ex.Message}");
            }
            finally
            {
                _timerElapsedHandlingEvent.Set();
            }
        }

        internal bool CheckLoginState()
        {
            var authenticated = _pacAuth.IsValidLogin();
            // Example: user A was logged in and user B now is. authenticated is unchanged but the
            // id differs, so the sign-in branch runs and listening resumes for B.
            if (authenticated != _isLoggedInFlag || _prevLoggedInUser != _pacAuth.OxygenUserId)
            {
                try
                {
                    if (authenticated)
                    {
                        _logger.Info($"User '{_pacAuth.OxygenUserId}' has signed in. Resume models activity events listening");
                        _logger.Info(_pacAuth.GetSSOMiddlewareDescription());
                        _activeModelsProvider.ResumeEventsListening();
                    }
                    else
                    {
                        _logger.Info($"The user has logged out. Suspending models activity events listening");
                        _activeModelsProvider.SuspendEventListening();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn($"Error while changing login state to {authenticated}: {ex.Message}");
                }
                // The flags are updated even when resuming or suspending threw, so a failed switch
                // is not retried until the state changes again.
                _isLoggedInFlag = authenticated;
                _prevLoggedInUser = _pacAuth.OxygenUserId;
            }
            return authenticated;
        }

        internal void ProcessModel(ActivityInfo model)
        {
            // On a cold cache, where the metadata files are missing, the folder is created if
            // needed before the fetcher writes into it.
            var modelCacheFolderPath = _fileSystem.Path.Combine(_settingsManager.RootCachePath, model.ModelGuidAsString);
            if (!_cacheManager.ModelMetadataFilesExist(model.ModelGuidAsString))
            {
                if (!_fileSystem.Directory.Exists(modelCacheFolderPath))
                    _fileSystem.Directory.CreateDirectory(modelCacheFolderPath);
                _logger.Debug($"Polling cold cache for model {model.ModelGuidAsString}.");
            }
            var modelMetadata = new CacheModelMetadata(modelCacheFolderPath, model.ProjectGuidAsString, model.ModelGuidAsString, model.Region,
                    modelCacheFolderPath, model.ControlledLinkInformation,_fileSystem);
            if(_pollingFetcher.FetchStreams(modelMetadata))
                _logger.Info($"Updates now available in PacCache for model {model.ModelGuidAsString}");
            else
            {
                _logger.Debug($"No updates for model {model.ModelGuidAsString}.");
            }
        }

        internal void RandomDelay()
        {
            // The drawn number is taken as seconds, so 7 gives a 7000 ms blocking wait on the
            // timer thread.
            Task.Delay(_random.Next(_settingsManager.MaxPollFrequencySecRandomBuffer) * 1000).Wait();
        }

        private bool IsValidTouchActivity(ActivityInfo activity)
        {
            // Both the project and model GUID strings must be present and parse as GUIDs; the
            // parsed values are discarded.
            return !String.IsNullOrWhiteSpace(activity.ProjectGuidAsString) && Guid.TryParse(activity.ProjectGuidAsString, out Guid guid) &&
                !String.IsNullOrWhiteSpace(activity.ModelGuidAsString) && Guid.TryParse(activity.ModelGuidAsString, out Guid guid2);
        }

        private void EnqueueModel(ActivityInfo newModel)
        {
            var breadcumbFileExist = _breadCrumb.TryRead(out var breadcumbQueue);
            if(!breadcumbFileExist)
                _logger.Warn($"Polling Strategy Enqueue a Model. Breadcrumb file does not exists.");
            // The breadcrumb's model ids decide which tracked models are still wanted.
            HashSet<string> actualQueueHashSet = new HashSet<string>(breadcumbQueue.Select(m => m.ModelGuidAsString));     
            var modelId = new Guid(newModel.ModelGuidAsString);
            // Tracked models missing from the breadcrumb are removed, and their cache folders are
            // deleted only when the breadcrumb was read. Example: with A and B tracked, a
            // breadcrumb of B and C, and new model C, A is removed and C is added.
            var untrackedModels = _modelActivityMap.Values.Select(m => m.ModelGuidAsString).Where(m => !actualQueueHashSet.Contains(m)).ToList();
            if (untrackedModels.Count > 1)
                _logger.Warn($"Rotation of Models in Polling Strategy. The number of unkracked models is {untrackedModels.Count}");
            foreach (var m in untrackedModels)
            {
                OnModelRemoved(m, breadcumbFileExist);
            }

            _activeModelsProvider.AddModel(new ActivityModelInfo(
                new Guid(newModel.ProjectGuidAsString), modelId, 
                newModel.VersionUrn.HasValue ? newModel.VersionUrn.Value : string.Empty, newModel.Region));
            // TryAdd keeps an existing entry, so a repeat Touch for a model that is still tracked
            // does not replace its stored ActivityInfo.
            _modelActivityMap.TryAdd(modelId, newModel);
            _logger.Debug($"Add model {newModel.ProjectGuidAsString}|{modelId} to Polling Strategy");
        }

        private void OnModelRemoved(string modelId, bool deleteModelFiles = false)
        {
            try
            {
                // new Guid throws on a malformed id; the exception is caught below, the model
                // stays tracked and nothing is deleted.
                var modelGuid = new Guid(modelId);
                _activeModelsProvider.RemoveModel(modelGuid);
                _modelActivityMap.TryRemove(modelGuid, out _);
                if (deleteModelFiles)
                    _cacheManager.DeleteModelFolder(modelId, true, "Delete untracked");
                    
                _logger.Debug($"Remove model {modelId} from Polling Queue");
            }
            catch (Exception ex)
            {
                _logger.Error($"Unable to remove model from Polling Queue: {ex.Message}");
            }
        }

        private void ConsumeBreadcrumb(Queue<ActivityInfo> breadcrumbQueue)
        {
            foreach (var m in breadcrumbQueue)
            {
                // Each replayed event calls EnqueueModel, which reads the breadcrumb again.
                OnNext(m);
            }
        }

        public override void Dispose(bool disposing)
        {
            // Only the first disposing call suspends listening and detaches the tick handler;
            // base.Dispose is called every time.
            if (!_isDisposed && disposing)
            {
                try
                {
                    _logger.Info("Unsubscribe all pubnub and default subscriptions");
                    // the Suspend also removes non pubnub subscription (Default Event Source)
                    _activeModelsProvider.SuspendEventListening();
                }
                catch (Exception ex)
                {
                    _logger.Error($"Unable to unsubscribe all subscriptions: {ex.Message}");
                }
                _timer.Elapsed -= OnPollTimerElapsed;
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
