/*
 * Polls the model service for new versions of one cached model and downloads their resource files
 * into the local cache, keeping a version file in step with what was saved. FetchStreams is the
 * entry point: it checks the login, resolves a controlled link's tip version through ForgeDm when
 * there is one, then opens a read operation through BeginReadDataSafely. That method picks the
 * version range from the cached latest version and falls back to HandleModelRollback or
 * HandleQuotaExceeded on the matching faults. Each returned version goes through
 * ReadDataSafelyForOneVersion and is appended to the version file only when all its resources
 * arrive, and the read operation is then closed with EndReadDataAsync. Every server call carries a
 * fresh ServiceModelSessionToken built the same way, and appending to and pruning of the version
 * file are serialized on the static PacCacheManager.VersionFileLock.
 */
namespace Autodesk.C4R.PAC.Core
{
    using Autodesk.Dorvanex.Diagnostics;
    using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
    using Autodesk.C4R.PAC.Core.GatewayClient;
    using Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource;
    using Autodesk.C4R.PAC.Core.ResourceDownload;
    using Autodesk.C4R.PAC.Core.Settings;
    using Autodesk.Extensions;
    using Autodesk.Gateway.Client;
    using Autodesk.Gateway.Client.Forge;
    using Autodesk.Gateway.Client.Entities;
    using Autodesk.Http;
    using Autodesk.Revit.RS.Common.Client.Helper;
    using Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization;
    using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
    using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
    using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
    using Autodesk.Revit.RS.Common.ClientServer.Proxy;
    using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO.Abstractions;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using DateTime = System.DateTime;
    using Guid = System.Guid;
    using IFileSystem = System.IO.Abstractions.IFileSystem;

    /// <summary>
    /// Resource polling fetcher
    /// </summary>
    public class PollingFetcher : IPollingFetcher
    {
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Degree of parallelism handed to DownloadBatch for each version's missing resources.
        /// </summary>
        private const int NumberOfParallelTasks = 2;
        /// <summary>
        /// User name placed in every session token this class builds, alongside the PAC login's
        /// Oxygen user id.
        /// </summary>
        private const string PacUsername = "PAC";
        /// <summary>
        /// Keys for the structured log entries that tag each server call with the model GUID and
        /// the session token's operation GUID.
        /// </summary>
        private const string ModelGuidKey = "ModelGuid";
        private const string OperationGuidKey = "OperationGuid";

        private readonly ILog _logger;
        private readonly IPollingStatisticsAggregator _pollingStatisticsAggregator;
        private readonly ISettingsManager _settingsManager;
        private readonly IPacAuth _pacAuth;
        private readonly IModelServiceClientProvider _clientProvider;
        private readonly ISignedUriCacheFactory _cacheFactory;
        private readonly ICacheManager _cacheManager;
        private readonly IGatewayClientProvider<IForgeDmClient> _forgeClientProvider;
        private readonly ICloudConfigClient _cloudConfigClient;
        private readonly IDataStorageProvider _dataStorageProvider;

        // The following is not the actual default model version as in ModelVersion.InvalidModelVersion
        // but is what the server uses when PAC calls the BeginReadData() and avoid throwing exceptions as
        // opposed to passing the /Client/Model/ModelVersion.InvalidModelVersion to server.
        // We also consider clients before Introducing EpisodeGUid get into the same state.
        private static GUIDValue PreIntroductionClientModelId = new GUIDValue(new Guid("2E8B291A-064B-473F-81C8-8DACD671E8AD"));
        /// <summary>
        /// Lower bound of a read that starts from nothing: version -1 with an invalid episode GUID,
        /// used for an empty cache and for the full re-read after a rollback.
        /// </summary>
        private static readonly ModelVersion PacFirstModelVer = new ModelVersion(
                                                                new VersionNumber(-1),
                                                                new ModelHistoryCheckInfo(
                                                                EpisodeGuid.Invalid,
                                                                PreIntroductionClientModelId));

        public PollingFetcher(
            ILog logger,
            IPollingStatisticsAggregator pollingStatisticsAggregator,
            IPacAuth pacAuth,
            IModelServiceClientProvider clientProvider,
            ISignedUriCacheFactory cacheFactory,
            ICacheManager cacheManager,
            ISettingsManager settingsManager,
            IGatewayClientProvider<IForgeDmClient> forgeClientProvider,
            ICloudConfigClient configClient,
            IDataStorageProvider dataStorageProvider,
            IFileSystem fileSystem)
        {
            _logger = logger;
            _pollingStatisticsAggregator = pollingStatisticsAggregator;
            _settingsManager = settingsManager;
            _pacAuth = pacAuth;
            _clientProvider = clientProvider;
            _cacheFactory = cacheFactory;
            _cacheManager = cacheManager;
            _forgeClientProvider = forgeClientProvider;
            _cloudConfigClient = configClient;
            _dataStorageProvider = dataStorageProvider;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Returns true only when at least one new version was saved. False covers no login, a
        /// failed tip lookup, an empty or failed read, a read with nothing new, and a first version
        /// that fails. A null cacheMetadata is rejected by Check before anything else runs.
        /// </summary>
        public bool FetchStreams(CacheModelMetadata cacheMetadata)
        {
            Check.IsNotNull(cacheMetadata, nameof(cacheMetadata));

            if (!_pacAuth.IsValidLogin())
            {
                _logger.Info("No active A360 login at this time; skipping FetchStreams");
                return false;
            }

            cacheMetadata.LogCacheLocations(_logger);

            // Guid.Parse throws for a ModelGuid that is not a GUID string, and nothing in this
            // method catches it.
            var modelIdentity = new ModelIdentity(new GUIDValue(Guid.Parse(cacheMetadata.ModelGuid)));
            var pacCacheManager = PACHelper.GetCacheModelManager(cacheMetadata.ProjectLocation, modelIdentity.IdentityGUID.GUID, cacheMetadata.CacheLocations);

            // With no version recorded in the version file, every file of each cache location is
            // unregistered from the cache manager (which deletes it) before the full fetch rebuilds it.
            if (pacCacheManager.LatestVersion == null)
            {
                // Locations that are not on disk are filtered out first, so GetFiles is only
                // called on existing folders.
                foreach (var cacheLocation in cacheMetadata.CacheLocations.Where(_fileSystem.Directory.Exists))
                {
                    foreach (var file in _fileSystem.Directory.GetFiles(cacheLocation, "*", System.IO.SearchOption.AllDirectories))
                    {
                        _cacheManager.Remove(file);
                    }
                }
            }

            // Stays empty for ordinary models; when set, the tip URN is copied into every session
            // token so each server call names that version.
            Maybe<string> tipVersionUrn = (string)null;
            if (cacheMetadata.ControlledLinkInformation.HasValue)
            {
                //In our ForgeDm world, all models are synced.
                //For controlled link case, we need to use ForgeDm API to go get the tip and then then model session token when call into Model Service API
                GetVersionItemRequest getVersionRequest = new GetVersionItemRequest
                {
                    ProjectId = cacheMetadata.ControlledLinkInformation.Value.ForgeProjectId,
                    VersionId = Urn.FromString(cacheMetadata.ControlledLinkInformation.Value.VersionUrn)
                };
                // A new request id per lookup, logged on the next line so this ForgeDm call can be
                // matched in service logs.
                getVersionRequest.Headers[HeaderNames.XAdsRequestId] = Guid.NewGuid().ToString();
                _logger.Info($"Controlled Link GetVersionItem x-ads-request-id is {getVersionRequest.Headers[HeaderNames.XAdsRequestId]}");
                // Blocks on the async ForgeDm call; the client is chosen by the model's region.
                GetItemResponse getVersionResponse = _forgeClientProvider.GetClient(cacheMetadata.Region).GetVersionItemAsync(getVersionRequest).GetAwaiter().GetResult();

                if (getVersionResponse.IsSuccessStatusCode)
                {
                    tipVersionUrn = getVersionResponse.Item.Tip.Id;
                    _logger.Info($"Tip version for controlled link from ForgeDm is {tipVersionUrn}");
                }
                else
                {
                    _logger.Warn($"Unable to get tip version from ForgeDm for controlled link with Forge project id {getVersionRequest.ProjectId} and version Urn {getVersionRequest.VersionId}. "
                        + $"Status Code: {getVersionResponse.StatusCode} aborting");
                    _logger.Info($"ModelGuid: {cacheMetadata.ModelGuid}");
                    // Without the tip the server calls cannot name the linked version, so the poll
                    // ends before any read operation is opened and nothing needs closing.
                    return false;
                }
            }

            var numNewVersions = 0; // number of versions saved to the cache
            ModelDataAccessToken beginReadAccessToken;
            // Both outputs matter: the map lists the versions to fetch, and the token identifies
            // the open read operation that EndReadDataAsync must close.
            var modelDataResourceMap = BeginReadDataSafely(pacCacheManager, modelIdentity, cacheMetadata, tipVersionUrn, out beginReadAccessToken);
            // A missing token or the server's no-update token means there is nothing new to
            // stream.
            var getStreams = beginReadAccessToken != null && beginReadAccessToken.AccessGuid != ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid;

            // Covers the rollback path, which returns a null map after closing its own read, and
            // the fault paths that leave the token null.
            if (modelDataResourceMap == null || !getStreams)
            {
                return false;
            }

            // ExpectedVersionCount is the number of versions the server returned for the requested
            // range.
            _logger.Info(new Dictionary<string, object>
            {
                {"ExpectedVersionCount", modelDataResourceMap.Values.Count },
                { ModelGuidKey, cacheMetadata.ModelGuid }
            });

            foreach (var version in modelDataResourceMap)
            {
                // The version's own latest episode GUID names the subfolder its resources are
                // checked in. If the second of three versions fails, only the first is appended
                // and the third is never tried, so the version file gains no entry past a failed
                // one.
                if (ReadDataSafelyForOneVersion( version.Value, cacheMetadata, modelIdentity, beginReadAccessToken, version.Key.HistoryCheckInfo.LatestEpisodeGuid, tipVersionUrn))
                {
                    // Appended one version at a time so that versions saved before a later failure
                    // stay recorded.
                    var dataResMap = new ModelDataResourceMap { { version.Key, version.Value} };
                    // Being static, the lock serializes version-file writes across all instances,
                    // including the pruning done in HandleModelRollback.
                    lock (PacCacheManager.VersionFileLock)
                    {
                        pacCacheManager.Append(dataResMap);
                    }
                    numNewVersions++;
                }
                else
                {
                    // Read failed on a version: we must stop updating the PAC file.
                    _logger.Warn($"Failed to read data for {version.Key}");
                    break;
                }
            }

            // register the .ver and .res files only if the model still exists (has not been deleted or soft deleted)
            if (_cacheManager.ModelMetadataFilesExist(cacheMetadata.ModelGuid))
            {
                // The .ver and .res files sit directly in the project location and are named after
                // the model GUID.
                var versFile = _fileSystem.Path.Combine(cacheMetadata.ProjectLocation, cacheMetadata.ModelGuid + ".ver");
                var resFile = _fileSystem.Path.Combine(cacheMetadata.ProjectLocation, cacheMetadata.ModelGuid + ".res");

                _cacheManager.AddItem(versFile);
                _cacheManager.AddItem(resFile);
            }

            // Called with no proxy, so EndReadDataAsync builds and disposes its own buffered one;
            // it runs even after a version failed, closing the operation opened above.
            EndReadDataAsync(cacheMetadata, modelIdentity, beginReadAccessToken, tipVersionUrn).ConfigureAwait(false).GetAwaiter().GetResult();
            // Counts only the versions appended to the version file, not the number the server
            // offered.
            _pollingStatisticsAggregator.UpdateModelSwcStatistics(new Guid(cacheMetadata.ModelGuid), numNewVersions, DateTime.UtcNow);

            _logger.Info(new Dictionary<string, object>
            {
                {"ActualVersionCount", modelDataResourceMap.Values.Count },
                { ModelGuidKey, cacheMetadata.ModelGuid }
            });

            // In case of no new versions, we shouldn't return true to
            // invoke the polling event again. There are no new data and
            // we can cool off a little
            return numNewVersions > 0;
        }

        /// <summary>
        /// Returns true only when every resource's entry in resourcesFetched is FetchSuccess at the
        /// end, either because its file already sits in the episode folder or after DownloadBatch,
        /// which receives the shared status map. A null token or a null or empty list returns true
        /// at once. A model trimmed from the cache during the download returns false after its
        /// folder is deleted.
        /// </summary>
        internal bool ReadDataSafelyForOneVersion(
            ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList,
            CacheModelMetadata cacheMetadata,
            ModelIdentity modelIdentity,
            ModelDataAccessToken accessToken,
            EpisodeGuid episodeGuid,
            Maybe<string> tipVersionUrn)
        {
            var result = true;

            if (accessToken == null || resourceList == null || resourceList.Count <= 0)
            {
                return result;
            }

            // Taken before downloading, so a trim by cache control during the download can be told
            // apart from a model that had no metadata files to begin with.
            var modelMetadataFilesExist = _cacheManager.ModelMetadataFilesExist(cacheMetadata.ModelGuid);

            var resourcesToDownload = new List<ResourceToDownload>();
            // Concurrent because it is handed to DownloadBatch along with a parallelism of two;
            // each resource starts at Ok and must reach FetchSuccess to count as fetched.
            var resourcesFetched = new ConcurrentDictionary<ModelDataResourceInfo, PacStatusCode>();
            // The helper is given every resource of the version, including the ones skipped below
            // because they are already on disk.
            var helper = new ResourceDownloadHelper(
                resourceList
                    .Select(r => r.Key).ToList(),
                accessToken,
                _logger,
                _clientProvider,
                _cacheFactory,
                _cacheManager,
                _cloudConfigClient,
                _dataStorageProvider,
                _fileSystem);
            ServiceModelSessionToken sessionToken;
            ModelLocation modelLocation;

            foreach (var resource in resourceList)
            {
                try
                {
                    var resourceFileName = resource.Key.ResourceFileName;
                    var downloadLocations =
                        cacheMetadata.GetCacheModelResourceLocations(resourceFileName);

                    // Each resource gets its own session token with a fresh operation GUID,
                    // carrying the project GUID and, for controlled links, the tip URN.
                    sessionToken = new ServiceModelSessionToken(
                        modelIdentity,
                        PacUsername,
                        _pacAuth.OxygenUserId,
                        string.Empty,
                        Environment.MachineName,
                        Guid.NewGuid().ToString(),
                        imsAuthKey: null,
                        imsUserId: null,
                        projectGuid: cacheMetadata.ProjectGuid);
                    if (tipVersionUrn.HasValue)
                    {
                        sessionToken.ModelVersionUrn = tipVersionUrn.Value;
                    }

                    // Hub and project GUIDs stay empty in the location; only the OSS location type
                    // and the region are set.
                    modelLocation = new ModelLocation(hubGuid: string.Empty, projectGuid: string.Empty,
                                                      modelLocationType: ModelLocationType.OSS,
                                                      region: cacheMetadata.Region);
                    sessionToken.ModelLocation = modelLocation;

                    // TryAdd keeps the first status if the same resource info appears twice in the
                    // list.
                    resourcesFetched.TryAdd(resource.Key, PacStatusCode.Ok);
                    // Only the first cache location decides whether the file is already present;
                    // all locations are passed on with the download request.
                    var targetLocation = downloadLocations[0];

                    // Check if file exists in Episode folder. If yes, skip the file
                    var directoryInfo = _fileSystem.DirectoryInfo.New(targetLocation);
                    var containingDirectory = directoryInfo.Parent.FullName;
                    // Example: a target file a.dat in folder M with episode GUID E is looked for
                    // as M/E/a.dat.
                    var finalLocation = _fileSystem.Path.Combine(containingDirectory, episodeGuid.GUIDValue.GUID.ToString(), directoryInfo.Name);
                    if (!_fileSystem.File.Exists(finalLocation))
                    {
                        resourcesToDownload.Add(new ResourceToDownload
                        {
                            EpisodeGuid = episodeGuid,
                            LocationsThatNeedFile = downloadLocations,
                            ResourceInfo = resource.Key,
                            SessionToken = sessionToken
                        });
                    }
                    else
                    {
                        // Skipped resources count as fetched without any download.
                        resourcesFetched[resource.Key] = PacStatusCode.FetchSuccess;
                        _logger.Info($"Resource {finalLocation} already exists. Skip download.");
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    result = false;
                    // Stops queuing, but the resources queued so far still go to DownloadBatch
                    // below. Later resources get no status entry, and the final check runs only
                    // while result is true, so it never looks up a missing key.
                    break;
                }
            }

            try
            {
                // Called even when nothing was queued; any exception it throws fails the version
                // but does not skip the trim check below.
                helper.DownloadBatch(resourcesToDownload, resourcesFetched, NumberOfParallelTasks);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                result = false;
            }

            // If model was deleted in Autohub the model folder should already be handled. Don't bother cleaning up.
            // If cache control removed it and we downloaded currently trimmed files we should remove model folder
            if (modelMetadataFilesExist && !_cacheManager.ModelMetadataFilesExist(cacheMetadata.ModelGuid))
            {
                _logger.Warn($"Model {cacheMetadata.ModelGuid} was trimmed during is was downloaded by PollingFetcher.");
                _cacheManager.DeleteModelFolder(cacheMetadata.ModelGuid, true, "Model was trimmed during Polling.");
                // Returning false keeps FetchStreams from appending this version for a model that
                // is no longer cached.
                return false;
            }

            if (result)
            {
                // Any resource still at Ok, meaning queued but never marked fetched, makes the
                // whole version fail.
                result = !resourceList.Any(resource => resourcesFetched[resource.Key] != PacStatusCode.FetchSuccess);
            }

            return result;
        }

        /// <summary>
        /// When model is rolled back, we should download all the versions list to make sure cache is not tampered
        /// </summary>
        /// <param name="modelIdentity"></param>
        /// <param name="cacheMetadata"></param>
        /// <param name="accessToken"></param>
        /// <param name="tipVersionUrn">tip version urn for controlled link cases which requires us to stream the correct model version</param>
        /// <returns></returns>
        private ModelDataResourceMap HandleModelRollback(ModelIdentity modelIdentity, CacheModelMetadata cacheMetadata, Maybe<string> tipVersionUrn, out ModelDataAccessToken accessToken)
        {
            _logger.Info("PAC is switching to streamed proxy to download all resources.");
            // The streamed proxy, owned and disposed here, is also passed to EndReadDataAsync so
            // the operation is closed through the same proxy that opened it.
            using (var clientProxy = _clientProvider.BuildStreamedClientProxy(cacheMetadata.Region))
            {
                var modelDataResourceMap = new ModelDataResourceMap();
                var sessionToken = new ServiceModelSessionToken(
                    modelIdentity,
                    PacUsername,
                    _pacAuth.OxygenUserId,
                    string.Empty,
                    Environment.MachineName,
                    Guid.NewGuid().ToString(),
                    imsAuthKey: null,
                    imsUserId: null,
                    projectGuid: cacheMetadata.ProjectGuid);
                if (tipVersionUrn.HasValue)
                {
                    sessionToken.ModelVersionUrn = tipVersionUrn.Value;
                }

                _logger.Info("Calling BeginReadData");
                _logger.Info(new Dictionary<string, object>
                {
                    { ModelGuidKey, modelIdentity.IdentityGUID.GUID },
                    { OperationGuidKey, sessionToken.OperationGUID }
                });

                accessToken = null;
                // Reads from version -1 up to the maximum, so the server lists every version in
                // the model's current history.
                var request = new BeginReadDataRequestMessage
                {
                    SessionToken = sessionToken,
                    RequestedVersionFrom = PacFirstModelVer,
                    RequestedVersionTo = ModelVersion.MaxModelVersion,
                    ReadOption = ReadDataOption.UpdateEpisodes,
                };
                try
                {
                    var response = clientProxy.Proxy.BeginReadDataAsync(request).GetAwaiter().GetResult();
                    modelDataResourceMap = response.ModelDataResourceMap;
                    accessToken = response.DataAccessToken;

                    // Clean unwanted version files
                    var pacCacheManager = PACHelper.GetCacheModelManager(cacheMetadata.ProjectLocation, modelIdentity.IdentityGUID.GUID, cacheMetadata.CacheLocations);
                    // Same static lock FetchStreams uses when appending, so pruning and appending
                    // never interleave.
                    lock (PacCacheManager.VersionFileLock)
                    {
                        pacCacheManager.RemoveObsolete(modelDataResourceMap);
                    }
                }
                catch (Exception e)
                {
                    // When model is deleted
                    _logger.Error(e);
                }
                finally
                {
                    // EndReadDataAsync already logs its own failures, and this catch also guards
                    // the blocking wait. A null token from a failed read makes it return without a
                    // call.
                    try
                    {
                        // Close the model data operation
                        EndReadDataAsync(cacheMetadata, modelIdentity, accessToken, tipVersionUrn, clientProxy).ConfigureAwait(false)
                                                                                                               .GetAwaiter()
                                                                                                               .GetResult();
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e);
                    }
                    _logger.Info($"PAC finished downloading all resources from server.");
                }
                // Always null, so FetchStreams saves no versions in this poll; the next poll
                // computes its range from the pruned version file.
                return null;
            }
        }

        /// <summary>
        /// Retries the same version range over a streamed proxy after the buffered call hit
        /// QuotaExceededException. On failure the error is logged, any opened read is closed and an
        /// empty map is returned, with the token still null unless the server had already answered.
        /// </summary>
        private ModelDataResourceMap HandleQuotaExceeded(CacheModelMetadata cacheMetadata, ModelIdentity modelIdentity, ModelVersion fromVer, ModelVersion toVer, Maybe<string> tipVersionUrn, out ModelDataAccessToken accessToken)
        {
            _logger.Info("PAC is switching to streamed proxy to download version.");
            using (var clientProxy = _clientProvider.BuildStreamedClientProxy(cacheMetadata.Region))
            {
                accessToken = null;
                var modelDataResourceMap = new ModelDataResourceMap();
                var projGuid = cacheMetadata.ProjectGuid;
                var sessionToken = new ServiceModelSessionToken(
                    modelIdentity,
                    PacUsername,
                    _pacAuth.OxygenUserId,
                    string.Empty,
                    Environment.MachineName,
                    Guid.NewGuid().ToString(),
                    imsAuthKey: null,
                    imsUserId: null,
                    projectGuid: projGuid);
                if (tipVersionUrn.HasValue)
                {
                    sessionToken.ModelVersionUrn = tipVersionUrn.Value;
                }

                try
                {
                    modelDataResourceMap = BeginReadData(clientProxy, fromVer, toVer, sessionToken, out accessToken);
                    _logger.Info($"PAC finished downloading resources from server.");
                }
                catch (Exception exc)
                {
                    _logger.Error(exc);
                    EndReadDataAsync(cacheMetadata, modelIdentity, accessToken, tipVersionUrn, clientProxy)
                        .ConfigureAwait(false).GetAwaiter().GetResult();
                }

                // On success the read stays open; FetchStreams closes it after the versions are
                // processed.
                return modelDataResourceMap;
            }
        }

        /// <summary>
        /// Sends one blocking BeginReadData request for the range with episode updates requested
        /// and returns the server's resource map. The token is set only after a reply, and every
        /// exception reaches the caller, which decides how to recover.
        /// </summary>
        private ModelDataResourceMap BeginReadData(IClientProxy<IModelService> clientProxy, ModelVersion fromVer, ModelVersion toVer, ServiceModelSessionToken sessionToken, out ModelDataAccessToken accessToken)
        {
            _logger.Info("Calling BeginReadData");
            _logger.Info(new Dictionary<string, object>
            {
                { ModelGuidKey, sessionToken.ModelIdentity.IdentityGUID.GUID },
                { OperationGuidKey, sessionToken.OperationGUID }
            });

            var request = new BeginReadDataRequestMessage
            {
                SessionToken = sessionToken,
                RequestedVersionFrom = fromVer,
                RequestedVersionTo = toVer,
                ReadOption = ReadDataOption.UpdateEpisodes,
            };

            var response = clientProxy.Proxy.BeginReadDataAsync(request).GetAwaiter().GetResult();
            var modelDataResourceMap = response.ModelDataResourceMap;
            accessToken = response.DataAccessToken;

            _logger.Info("Finished BeginReadData");
            _logger.Info(new Dictionary<string, object>
            {
                { ModelGuidKey, sessionToken.ModelIdentity.IdentityGUID.GUID },
                { OperationGuidKey, sessionToken.OperationGUID }
            });

            return modelDataResourceMap;
        }

        /// <summary>
        /// Closes a read operation opened by BeginReadData. It returns without a call for a null
        /// token or the no-update token, builds its own session token with a fresh operation GUID,
        /// and logs and swallows every exception, so callers can use it in cleanup paths.
        /// </summary>
        private async Task EndReadDataAsync(CacheModelMetadata cacheMetadata, ModelIdentity modelIdentity, ModelDataAccessToken accessToken, Maybe<string> tipVersionUrn, IClientProxy<IModelService> clientProxy = null)
        {
            if (accessToken == null || accessToken.AccessGuid == ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid)
            {
                return;
            }

            try
            {
                var projGuid = cacheMetadata.ProjectGuid;
                var sessionToken = new ServiceModelSessionToken(
                    modelIdentity,
                    PacUsername,
                    _pacAuth.OxygenUserId,
                    string.Empty,
                    Environment.MachineName,
                    Guid.NewGuid().ToString(),
                    imsAuthKey: null,
                    imsUserId: null,
                    projectGuid: projGuid);
                if (tipVersionUrn.HasValue)
                {
                    sessionToken.ModelVersionUrn = tipVersionUrn.Value;
                }
                _logger.Info("Calling EndReadData");
                _logger.Info(new Dictionary<string, object>
                {
                    { ModelGuidKey, sessionToken.ModelIdentity.IdentityGUID.GUID },
                    { OperationGuidKey, sessionToken.OperationGUID }
                });

                if (clientProxy == null)
                {
                    // With no proxy supplied, a buffered one is built and disposed here; a
                    // supplied proxy stays owned by the caller and is not disposed.
                    using (clientProxy = _clientProvider.BuildBufferedClientProxy(cacheMetadata.Region))
                    {
                        await clientProxy.Proxy.EndReadDataAsync(sessionToken, accessToken, Guid.Empty).ConfigureAwait(false);
                    }
                }
                else
                {
                    await clientProxy.Proxy.EndReadDataAsync(sessionToken, accessToken, Guid.Empty).ConfigureAwait(false);
                }

                _logger.Info("Finished EndReadData");
                _logger.Info(new Dictionary<string, object>
                    {
                        { ModelGuidKey, sessionToken.ModelIdentity.IdentityGUID.GUID },
                        { OperationGuidKey, sessionToken.OperationGUID }
                    });
            }
            catch (Exception exc)
            {
                this._logger.Error(exc);
            }
        }

        /// <summary>
        /// Opens the read for the next batch of versions and turns known faults into cache actions.
        /// Unauthorized, missing and unexpected failures return an empty map with a null token, so
        /// FetchStreams stops; rollback and quota faults are handed to their handlers.
        /// </summary>
        private ModelDataResourceMap BeginReadDataSafely(ICacheModelManager pacCacheManager, ModelIdentity modelIdentity, CacheModelMetadata cacheMetadata, Maybe<string> tipVersionUrn, out ModelDataAccessToken accessToken)
        {
            using (var clientProxy = _clientProvider.BuildBufferedClientProxy(cacheMetadata.Region))
            {
                var sessionToken = new ServiceModelSessionToken(
                    modelIdentity,
                    PacUsername,
                    _pacAuth.OxygenUserId,
                    string.Empty,
                    Environment.MachineName,
                    Guid.NewGuid().ToString(),
                    imsAuthKey: null,
                    imsUserId: null,
                    projectGuid: cacheMetadata.ProjectGuid);
                if (tipVersionUrn.HasValue)
                {
                    sessionToken.ModelVersionUrn = tipVersionUrn.Value;
                }

                var modelDataResourceMap = new ModelDataResourceMap();
                // Starts at version -1 for an empty cache, otherwise at the newest cached version
                // together with its episode GUID.
                var fromVer = PacFirstModelVer;
                if (pacCacheManager.LatestVersion != null)
                {
                    var mostRecentVersionNumber = pacCacheManager.LatestVersion.Version.Version;
                    var mostRecentEpisodeGuid = pacCacheManager.LatestVersion.HistoryCheckInfo.LatestEpisodeGuid;
                    fromVer = new ModelVersion(new VersionNumber(mostRecentVersionNumber),
                                               new ModelHistoryCheckInfo(
                                                   mostRecentEpisodeGuid,
                                                   PreIntroductionClientModelId));
                }

                // The upper bound is RevisionFetchLimit versions past the start. Example: with
                // version 12 cached and a limit of 5, the range is 12 to 17; with an empty cache
                // it is -1 to 4.
                var toVer = new ModelVersion(new VersionNumber(fromVer.Version.Version + _settingsManager.RevisionFetchLimit),
                    new ModelHistoryCheckInfo(
                        EpisodeGuid.Invalid,
                        PreIntroductionClientModelId));
                accessToken = null;

                try
                {
                    modelDataResourceMap = BeginReadData(clientProxy, fromVer, toVer, sessionToken, out accessToken);
                }
                catch (FaultException<UnauthorizedResourceFault>)
                {
                    _logger.Info($"User {sessionToken.SSO_UserName} is not authorized to access the model {cacheMetadata.ModelGuid}. Start cleaning up PAC cache of this model.");
                    // The whole cached model folder is removed when access is denied, just as for
                    // a deleted model below.
                    _cacheManager.DeleteModelFolder(cacheMetadata.ModelGuid, true, "Completed cleanup for unauthorized");
                }
                catch (FaultException<ModelMissingFault>)
                {
                    _logger.Info($"Model {cacheMetadata.ModelGuid} was deleted! Start cleaning up PAC cache of this model.");
                    _cacheManager.DeleteModelFolder(cacheMetadata.ModelGuid, true, "Completed cleanup for deleted");
                }
                catch (FaultException<ModelIncompatibleRollbackFault>)
                {
                    _logger.Info($"Model {cacheMetadata.ModelGuid} was rolled back! Start cleaning up PAC cache of the rolled-back versions.");
                    // The handler re-reads the full history to prune the version file and returns
                    // null, which ends this poll.
                    modelDataResourceMap = HandleModelRollback(modelIdentity, cacheMetadata, tipVersionUrn, out accessToken);
                }
                catch (QuotaExceededException)
                {
                    // Used only for the log: names the tip URN for a controlled link, otherwise
                    // the computed upper version.
                    var toVersion = tipVersionUrn.Or(toVer.ToString());
                    _logger.Info($"QuotaExceededException happened when calling BeginReadData API to download resources from version {fromVer} to {toVersion}");
                    // Retried with the same range over a streamed proxy; the buffered proxy opened
                    // here is disposed only after that retry returns.
                    modelDataResourceMap = HandleQuotaExceeded(cacheMetadata, modelIdentity, fromVer, toVer, tipVersionUrn, out accessToken);
                }
                catch (Exception e)
                {
                    // Any other failure is only logged; the empty map and null token make
                    // FetchStreams return false.
                    _logger.Error(e);
                }

                return modelDataResourceMap;
            }
        }
    }
}
