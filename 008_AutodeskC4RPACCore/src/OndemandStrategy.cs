/*
 * Runs one on-demand sync pass for a single model through an IOndemandFetcher. Execute checks the
 * login, makes sure the model's cache folder exists, opens the read with retries and appends the
 * returned version map to the model's version file. It then downloads versions newest first until
 * the fetcher reports convergence with the host's own sync, the model is trimmed, or nothing is
 * left, and finally ends the read. OnNext runs alongside and feeds the stream names the host
 * requests for this model into the fetcher, which is how convergence is detected. Failures are
 * logged rather than thrown from Execute.
 */
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Exceptions;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Revit.RS.Common.Client.Helper;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Microsoft.Practices.TransientFaultHandling;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO.Abstractions;

namespace Autodesk.C4R.PAC.Core
{
    class OndemandStrategy : AbstractStrategy
    {
        private readonly IFileSystem _fileSystem;
        private readonly IOndemandFetcher _ondemandFetcher;
        private readonly string _projectGuid;
        private readonly string _modelGuid;
        private readonly string _region;
        private readonly ILog _logger;
        private readonly ISettingsManager _settingsManager;
        private readonly IPacAuth _pacAuth;
        private readonly ICacheManager _cacheManager;

        public OndemandStrategy(ILog logger, IOndemandFetcher ondemandFetcher, IPacAuth pacAuth, IActivityManager activityManager, ISettingsManager settingsManager, ICacheManager cacheManager, IFileSystem fileSystem)
            : base(activityManager)
        {
            // Identity and region are copied from the fetcher, so the cache folder, the version
            // file and the OnNext filter all refer to the model the fetcher reads.
            _projectGuid = ondemandFetcher.ProjectGuid;
            _modelGuid = ondemandFetcher.ModelGuid;
            _region = ondemandFetcher.Region;
            _ondemandFetcher = ondemandFetcher;
            _settingsManager = settingsManager;
            _pacAuth = pacAuth;
            _logger = logger;
            _cacheManager = cacheManager;
            _fileSystem = fileSystem;


        }

        public override void Execute()
        {
            try
            {
                _logger.Info("Begin on-demand strategy.");

                // Ensure we're logged in
                if (!_pacAuth.IsValidLogin())
                {
                    _logger.Warn("No active A360 login at this time; skipping on-demand sync.");
                    return;
                }

                // Ensure our target directory exists
                var cacheLocation = _fileSystem.Path.Combine(_settingsManager.RootCachePath, _modelGuid);
                // Guid.Parse throws on a malformed model GUID; the outer catch logs it and the
                // pass ends before the folder is created.
                var currentModelIdentity = new ModelIdentity(new GUIDValue(Guid.Parse(_modelGuid)));

                _fileSystem.Directory.CreateDirectory(cacheLocation);

                // Allows up to two retries after the first attempt, with delays starting at 2
                // seconds and growing by 3 seconds, so BeginReadData runs at most three times.
                // Only exceptions the detection strategy classifies as transient are retried;
                // others reach the outer catch.
                var retryStrategy = new Incremental(2, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3));
                var retryPolicy = new RetryPolicy<TransientServiceErrorDetectionStrategy>(retryStrategy);

                retryPolicy.Retrying += (sender, args) =>
                {
                    _logger.Error($"Retry - Count: {args.CurrentRetryCount}, Delay: {args.Delay}, Exception: {args.LastException}");
                };

                ModelDataResourceMap dataResourceMap = null;
                // The map is assigned inside the lambda, so the result of the successful attempt
                // is the one kept.
                retryPolicy.ExecuteAction(() =>
                {
                    dataResourceMap = _ondemandFetcher.BeginReadData();
                });

                // A null map skips both the version-file update and the downloads, but EndReadData
                // below still runs.
                if (dataResourceMap != null)
                {
                    //-----------------------------------------------------------------------------------------
                    // Update version file
                    //
                    UpdateVersionFile(currentModelIdentity, cacheLocation, dataResourceMap);

                    // Download stream content
                    var metadata = new CacheModelMetadata(cacheLocation, _projectGuid, _modelGuid, _region, cacheLocation, Maybe.Empty<ControlledLinkInformation>(),_fileSystem);
                    _logger.Info("Begin on-demand sync.");

                    // Dictionary is ascending!  Iterate in reverse so we download the most recent versions first.
                    var dataResourceStack = new System.Collections.Generic.Stack<KeyValuePair<Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>>>();
                    // For versions 1.0, 1.1 and 2.0, the pops yield 2.0, then 1.1, then 1.0.
                    foreach(var dataResource in dataResourceMap)
                    {
                        dataResourceStack.Push(dataResource);
                    }
                    while (dataResourceStack.Count > 0)
                    {
                        var dataResource = dataResourceStack.Pop();
                        
                        // Bail if OnNext detected RVT download by revit. This means the we
                        // have converged with Revit sync.
                        if (_ondemandFetcher.HasConvergedWithRevitSync())
                        {
                            // The check runs before each version, so the version during which
                            // convergence was detected still finishes, and only older versions are
                            // skipped.
                            break;
                        }
                        try
                        {
                            // Each version's resources go into the folder of that version's latest
                            // episode.
                            _ondemandFetcher.ReadData(dataResource.Value, metadata, dataResource.Key.HistoryCheckInfo.LatestEpisodeGuid);
                        }
                        catch (ModelWasTrimmedException m)
                        {
                            _logger.Warn($"Model {m.ModelId} was trimmed during opening");
                            // The model folder is deleted and the loop stops; EndReadData below is
                            // still attempted.
                            _cacheManager.DeleteModelFolder(_modelGuid, true, "Model was trimmed during OnDemand.");
                            break;
                        }
                        catch (Exception e)
                        {
                            // a exception in one download shouldn't prevent us from downloading the rest of the versions
                            _logger.Error("An error occurred downloading stream. Move on to next.", e);
                        }
                    }

                    _logger.Info("End on-demand sync.");
                }

                try
                {
                    // Called whether or not any download ran; the fetcher itself returns early
                    // when no read was opened.
                    _ondemandFetcher.EndReadData();
                }
                catch (Exception e)
                {
                    _logger.Error("An error occurred calling EndReadData.", e);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unable to perform on-demand sync.", e);
            }
            finally
            {
                _logger.Info("End on-demand strategy.");
            }
        }

        public override void OnNext(ActivityInfo value)
        {
            // Only RequestStream events matter to this strategy; null values and all other
            // activities are ignored.
            if (value == null)
            {
                return;
            }
            
            // Is Revit downloading a file we are trying to fetch right now.
            if (value.Activity == Activity.RequestStream)
            {
                try
                {
                    // ActivityContext is expected as "modelGuid|episodeGuid|streamName". Any entry with
                    // fewer than three non-blank parts is ignored.
                    var stream = value.ActivityContext.Split('|');
                    if (stream == null || stream.Length < 3)
                    {
                        return;
                    }
                    if (String.IsNullOrWhiteSpace(stream[0].Trim()) || String.IsNullOrWhiteSpace(stream[1].Trim()) || String.IsNullOrWhiteSpace(stream[2].Trim()))
                    {
                        return;
                    }
                    var modelGuid = stream[0].Trim();
                    var streamName = stream[2].Trim();
                    // Example: "M|E|a.dat" with _modelGuid "M" adds "a.dat" to the fetcher. The
                    // comparison is an exact ordinal match, so a GUID written in a different case
                    // or format is ignored.
                    if (_modelGuid == modelGuid)
                    {
                        _ondemandFetcher.AddStreamDownloadedByRevit(streamName);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to handle 'RequestStream' event from Revit.", e);
                }
            }
        }
 
        private void UpdateVersionFile(ModelIdentity modelIdentity, string cacheLocation, ModelDataResourceMap dataResourceMap)
        {
            try
            {
                // The manager is created for this cache folder, with the same folder as its only
                // location.
                ICacheModelManager cacheModelManager = PACHelper.GetCacheModelManager(cacheLocation, modelIdentity.IdentityGUID.GUID, new List<string> { cacheLocation });

                if (cacheModelManager != null)
                {
                    // The static lock serialises this append with any other code in the process
                    // that takes PacCacheManager.VersionFileLock.
                    lock (PacCacheManager.VersionFileLock)
                    {
                        cacheModelManager.Append(dataResourceMap);
                    }

                    var versionFile = _fileSystem.Path.Combine(cacheLocation, $"{modelIdentity.IdentityGUID.GUID}.ver");
                    var resourceFile = _fileSystem.Path.Combine(cacheLocation, $"{modelIdentity.IdentityGUID.GUID}.res");
                    // Both <guid>.ver and <guid>.res in the model folder are registered with the
                    // cache manager, and only when a manager was obtained.
                    _cacheManager.AddItem(versionFile);
                    _cacheManager.AddItem(resourceFile);
                }
            }
            catch (Exception e)
            {
                // A failure here is logged as a warning, and the sync still goes on to download
                // streams.
                _logger.Warn("An error occurred updating model version file.", e);
            }
        }
    }
}
