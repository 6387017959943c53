/*
 * Keeps a local PAC cache of one model's data in step with the model service. FetchStreams checks
 * the PacAuth login, then asks the service for every version after the latest one recorded in the
 * cache. It passes each version's resources to ReadDataSafelyForOneVersion and appends each
 * finished version to the version file under PacCacheManager.versionFileLock. BeginReadDataSafely
 * opens the read and turns service faults into a cache cleanup, a rollback resync or a retry over
 * a streamed proxy. Each missing resource goes through Fetch, which gets a signed URI, downloads
 * through the storage provider named by a process-wide, lazily loaded storage configuration, and
 * moves the temp file into place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using Autodesk.Dorvanex;
using static Autodesk.Dorvanex.ApplicationServices;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Http;
using Autodesk.RevitServer.Storage;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.Helper;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ProjectOwnerCachePolicy;
using Autodesk.Revit.RS.Common.Client.Helper;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// The read-session methods are instance methods that log through the shared static context.
    /// Fetch and getSignedURIAndDownloadResources are static and take their logging context as a
    /// parameter, so each queued download can log through its own child context.
    /// </summary>
    public class ModelPrefetcher
    {
        /// <summary>
        /// Caps Parallel.Invoke in ReadDataSafelyForOneVersion. With 2, a version with five missing
        /// resources downloads them at most two at a time.
        /// </summary>
        private static readonly int numberOfParallelTasks = 2;

        /// <summary>
        /// Static logging context shared by all instances. The instance methods log through it
        /// directly, and each queued Fetch gets its own child context created from it.
        /// </summary>
        private static IExecutionContext fetcherObjContext = Context.CreateChildContext();

        /// <summary>
        /// User name placed in every session token built here, both for the storage-configuration
        /// call and for all model-service reads.
        /// </summary>
        private static string pacUsername = "PAC";
        /// <summary>
        /// Guards the one-time load of sRSStorageConfiguration. The field stays null until a
        /// logged-in call succeeds. Once it is set, every later caller gets the stored value
        /// without another service call.
        /// </summary>
        private static object sLockObjectForInitRSStorageConfiguration = new object();
        private static RevitServerStorageConfiguration sRSStorageConfiguration = null;
        /// <summary>
        /// Fixed client model id passed into every ModelHistoryCheckInfo that this class builds.
        /// </summary>
        private static GUIDValue sPreIntroductionClientModelId = new GUIDValue(new Guid("2E8B291A-064B-473F-81C8-8DACD671E8AD"));

        /// <summary>
        /// Version -1 with an invalid episode. It is the lower bound when the cache has no recorded
        /// version, and handleModelRollback uses it to request the full history up to
        /// ModelVersion.MaxModelVersion.
        /// </summary>
        private static ModelVersion pacFirstModelVer = new ModelVersion(new VersionNumber(-1), new ModelHistoryCheckInfo(EpisodeGuid.Invalid, sPreIntroductionClientModelId));

        internal string productPath;
        private string localCacheName;
        private string centralCacheName;

        /// <summary>
        /// Lazily loads the storage configuration with double-checked locking. The unlocked null
        /// test skips the lock after the first load, and the second test inside the lock keeps two
        /// threads from both calling the service. Without a valid login it returns null and makes
        /// no service call, so a later call can still load the value.
        /// </summary>
        public static RevitServerStorageConfiguration getRSStorageConfiguration(IClientProxy<IModelService> proxy, IExecutionContext fetcherThreadContext)
        {
            if (sRSStorageConfiguration == null)
            {
                // This method gets called when PAC needs to pull down the data from RSS and the PAC access token is
                // shared across all shared PAC users. We cannot fetch the data if there is no active A360 login.
                // In the past, this might happen if PAC is running in a shared login environment and the administrator has intentionally logged out.
                // Today, this situation is strictly going to happen in this one place because we create a default PAC access token on first launch
                // and keep it valid irrespective of the A360 login state.
                if (!PacAuth.Instance.IsValidLogin())
                {
                    // The context is optional; getSignedURIAndDownloadResources also checks its
                    // context for null before logging.
                    if (fetcherThreadContext != null)
                    {
                        fetcherThreadContext.GetLogger().Info("No active A360 login at this time; skipping getRSStorageConfiguration");
                    }

                    return null;
                }

                lock (sLockObjectForInitRSStorageConfiguration)
                {
                    // check again in case some other thread has populated the value.
                    if (sRSStorageConfiguration == null)
                    {
                        // Each load uses a fresh operation GUID, and that same GUID is written to
                        // the log below.
                        ServiceSessionToken sessionToken = new ServiceSessionToken(
                            pacUsername,
                            PacAuth.Instance.OxygenUserId,
                            PacAuth.Instance.OxygenAccessToken,
                            System.Environment.MachineName,
                            System.Guid.NewGuid().ToString());

                        if (fetcherThreadContext != null)
                        {
                            fetcherThreadContext.GetLogger().Info("Calling GetRevitServerStorageConfiguration");
                            fetcherThreadContext.GetLogger().Info(new Dictionary<string, object>()
                            {
                                {"OperationGuid", sessionToken.OperationGUID}
                            });
                        }

                        // If this call throws, the field stays null and the exception reaches the
                        // caller unwrapped. Fetch then reports it as SERVICE_ERROR.
                        sRSStorageConfiguration = proxy.Proxy.GetRevitServerStorageConfiguration(sessionToken);
                    }
                }
            }

            return sRSStorageConfiguration;
        }

        /// <summary>
        /// Sets the product path under the user's local application-data folder, plus the fixed
        /// local and central cache folder names. These are the only assignments made through the
        /// private setters.
        /// </summary>
        public ModelPrefetcher()
        {
            string appDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            productPath = Path.Combine(appDataPath, "Autodesk", "Revit");
            LocalCacheName = "CollaborationCache";
            CentralCacheName = "PacCache";
            fetcherObjContext.GetLogger().Info("Successfully constructed a model prefetcher " + "[TargetNode=" + PacCacheManager.Instance.TargetNode + "]");
        }

        /// <summary>
        /// Read-only outside the class; the constructor assigns it once.
        /// </summary>
        internal string LocalCacheName
        {
            get { return localCacheName; }
            private set { localCacheName = value; }
        }

        internal string CentralCacheName
        {
            get { return centralCacheName; }
            private set { centralCacheName = value; }
        }

        internal string ProductPath
        {
            get { return productPath; }
            private set { productPath = value; }
        }

        /// <summary>
        /// Empties the PAC cache of one model after the service reports the model missing or not
        /// accessible. For each cache location it calls Clear on a cache model manager, then dumps
        /// that folder, passing reCreateDir through. Cleanup goes on past a folder that fails to
        /// dump, but the success line is logged only when every folder was dumped.
        /// </summary>
        private void DumpCacheModel(CacheModelMetadata metadata, bool reCreateDir)
        {
            bool bAllCleaned = true;
            foreach (string cacheLocation in metadata.CacheLocations)
            {
                // The manager is built from the same project path, model GUID and location list on
                // every pass, so it does not depend on cacheLocation.
                ICacheModelManager cacheMgr = Autodesk.Revit.RS.Common.Client.Helper.PACHelper.GetCacheModelManager(Path.Combine(metadata.ProjectLocation, "PacCache"),
                                                                                             Guid.Parse(metadata.ModelGuid),
                                                                                             metadata.CacheLocations);
                cacheMgr.Clear();

                // A false result only marks the run as incomplete; the loop still goes on to the
                // remaining locations.
                if (!Autodesk.Revit.RS.Common.ClientServer.Helper.Utils.FileUtils.DumpDirectory(cacheLocation, null, 10, reCreateDir))
                {
                    bAllCleaned = false;
                }
            }

            if (bAllCleaned)
            {
                fetcherObjContext.GetLogger().Info("The PAC cache of model " + metadata.ModelGuid + " has been cleaned up successfully!");
            }
        }

        /// <summary>
        /// Brings one model's cache up to date and returns true when at least one new version was
        /// stored. Versions are processed in the map's order, and processing stops at the first one
        /// that fails. Example: with three versions in the map and the second one failing, one
        /// version is appended and the result is true.
        /// </summary>
        public bool FetchStreams(CacheModelMetadata cacheMetadata)
        {
            // This method gets called when PAC needs to pull down the data from RSS and the PAC access token is
            // shared across all shared PAC users. We cannot fetch the data if there is no active A360 login.
            // In other words, avoid fetches when the admin has logged out of the shared PAC.
            if (!PacAuth.Instance.IsValidLogin())
            {
                fetcherObjContext.GetLogger().Info("No active A360 login at this time; skipping FetchStreams");
                return false;
            }

            cacheMetadata.LogCacheLocations("FetchStreams");

            // Guid.Parse throws on a malformed ModelGuid, and that exception leaves this method
            // uncaught.
            Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelIdentity modelIdentity = new Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelIdentity(
                new Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.GUIDValue(Guid.Parse(cacheMetadata.ModelGuid)));

            ICacheModelManager pacCacheManager = PACHelper.GetCacheModelManager(Path.Combine(cacheMetadata.ProjectLocation, "PacCache"),
                                                                                modelIdentity.IdentityGUID.GUID,
                                                                                cacheMetadata.CacheLocations);
            // Clean up existing cache if any of the folders has been deleted.
            if (pacCacheManager.LatestVersion == null)
            {
                foreach (string locationStr in cacheMetadata.CacheLocations)
                {
                    PacCacheManager.Instance.Remove(locationStr);
                }
            }

            ModelDataAccessToken dataAccessToken = null;
            // When the read could not be opened, this returns an empty map with a null token.
            // After a rollback it returns null, and handleModelRollback has already ended its own
            // read by then.
            ModelDataResourceMap resourceMap = BeginReadDataSafely(pacCacheManager, modelIdentity, cacheMetadata, out dataAccessToken);

            int successVersionCount = 0;
            // Both values must be present. When a fault produced an empty map and a null token,
            // the code falls through and returns false.
            if (resourceMap != null && dataAccessToken != null)
            {
                // Only perform the data fetch if the dataAccessToken indicates that
                // there is data to fetch.   If the dataAccessToken indicates no update,
                // there is nothing to download.
                if (!dataAccessToken.AccessGuid.Equals(ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid))
                {
                    // Logged alongside ActualVersionCount below. A difference between the two
                    // means the loop stopped at a failed version.
                    fetcherObjContext.GetLogger().Info(new Dictionary<string, object>()
                    {
                        {"ExpectedVersionCount", resourceMap.Values.Count},
                        {"ModelGuid", cacheMetadata.ModelGuid}
                    });

                    foreach (KeyValuePair<ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>> resourceList in resourceMap)
                    {
                        // The version's latest episode GUID picks the per-episode folder that its
                        // resources are downloaded into.
                        if (ReadDataSafelyForOneVersion(resourceList.Value, cacheMetadata, modelIdentity, dataAccessToken,
                                                        resourceList.Key.HistoryCheckInfo.LatestEpisodeGuid))
                        {
                            // Each successful version is appended on its own, so versions stored
                            // before a later failure stay recorded.
                            ModelDataResourceMap targetResource = new ModelDataResourceMap();
                            targetResource.Add(resourceList.Key, resourceList.Value);

                            // handleModelRollback holds the same static lock while it removes
                            // obsolete versions, so appends and removals of the version file do
                            // not overlap.
                            lock (PacCacheManager.versionFileLock)
                            {
                                pacCacheManager.Append(targetResource);
                            }

                            successVersionCount++;
                        }
                        else
                        {
                            fetcherObjContext.GetLogger().Warn("Failed to read data for " + resourceList.Key);
                            // Stops at the first failed version; the versions after it are not
                            // attempted during this call.
                            break;
                        }
                    }

                    // Runs whether the loop finished or broke off. It closes the read opened by
                    // BeginReadDataSafely, using a new buffered proxy because none is passed.
                    EndReadData(cacheMetadata.ProjectGuid, modelIdentity, dataAccessToken);

                    fetcherObjContext.GetLogger().Info(new Dictionary<string, object>()
                    {
                        {"ActualVersionCount", successVersionCount},
                        {"ModelGuid", cacheMetadata.ModelGuid}
                    });
                }
            }

            return successVersionCount > 0;
        }

        /**
         * Download the given resource from storage and stash the content to Document.Location.
         * 
         * @param locationsThatNeedFile  Destination file locations.
         * @param dataAccessToken  The data access token given by ModelDataAccess BeginReadData call.
         * @param resourceInfo  The description object to indicate which resource can be downloaded.
         * @return the status code of the fetch.
         */
        internal static PacStatusCode Fetch(List<string> locationsThatNeedFile, ServiceModelSessionToken sessionToken, ModelDataAccessToken dataAccessToken,
                                            ModelDataResourceInfo resourceInfo, EpisodeGuid episodeGuid, IExecutionContext fetcherThreadContext)
        {
            string tmpFileExt = ".tmp";
            // Returns INVALID_ARGUMENT for a null or empty location list or for a missing token or
            // resource info. Otherwise OK is never returned: the result is FETCH_SUCCESS,
            // FETCH_NOT_NEEDED, FETCH_FAILURE or SERVICE_ERROR.
            if (locationsThatNeedFile == null || locationsThatNeedFile.Count < 1
                || dataAccessToken == null || sessionToken == null || resourceInfo == null)
            {
                return PacStatusCode.INVALID_ARGUMENT;
            }

            // Only the first location determines the path. For a first location A\M\res, the file
            // is downloaded to A\M\<episode GUID>\res.tmp and then moved to A\M\<episode
            // GUID>\res. ReadDataSafelyForOneVersion builds the same path to decide whether to
            // skip the fetch.
            DirectoryInfo resourceFileDir = new DirectoryInfo(locationsThatNeedFile[0]);
            var episodeDirStr = Path.Combine(resourceFileDir.Parent.FullName, episodeGuid.GUIDValue.GUID.ToString());
            string fromPath = Path.Combine(episodeDirStr, resourceFileDir.Name);
            string tmpFile = fromPath + tmpFileExt;

            PacStatusCode status = PacStatusCode.OK;

            // The buffered proxy is disposed when the method returns, including after a retry or
            // an error.
            using (IClientProxy<IModelService> downloadProxy = PacUtils.BuildBufferedClientProxy())
            {
                try
                {
                    fetcherThreadContext.GetLogger().Info("Retrieving tmp file");
                    fetcherThreadContext.GetLogger().Info(new Dictionary<string, object>()
                    {
                        {"ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID},
                        {"OperationGuid", sessionToken.OperationGUID}
                    });

                    // Try to download the resource a second time in case the HTTP call has returned Forbidden.
                    try
                    {
                        getSignedURIAndDownloadResources(downloadProxy, sessionToken, dataAccessToken, resourceInfo, tmpFile, fetcherThreadContext);
                    }
                    catch (AggregateException e)
                    {
                        // Task.Wait in getSignedURIAndDownloadResources wraps download failures in
                        // AggregateException, possibly nested. The loop therefore walks
                        // InnerException down to the innermost exception before testing its status
                        // code.
                        Exception ex = e;
                        Exception ine = e.InnerException;
                        while (ine != null)
                        {
                            ex = ine;
                            ine = ex.InnerException;
                        }

                        HttpRequestStatusException httpRequestException = ex as HttpRequestStatusException;
                        if (httpRequestException != null && httpRequestException.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            // The retry repeats both steps, so it first asks GetDataURI for a
                            // fresh signed URI and then downloads again. A second failure of any
                            // kind is not caught here and becomes SERVICE_ERROR.
                            getSignedURIAndDownloadResources(downloadProxy, sessionToken, dataAccessToken, resourceInfo, tmpFile, fetcherThreadContext);
                        }
                        else
                        {
                            // Any other wrapped failure is rethrown unchanged to the outer catch.
                            // Errors from GetDataURI or from loading the configuration are not
                            // wrapped, so they never reach this catch and also end as
                            // SERVICE_ERROR.
                            throw;
                        }
                    }

                    fetcherThreadContext.GetLogger().Info("Retrieved tmp file");
                    fetcherThreadContext.GetLogger().Info(new Dictionary<string, object>()
                    {
                        {"ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID},
                        {"OperationGuid", sessionToken.OperationGUID}
                    });

                    try
                    {
                        // MoveExisting receives the final path and the downloaded temp file. True
                        // maps to FETCH_SUCCESS and false maps to FETCH_NOT_NEEDED, which
                        // ReadDataSafelyForOneVersion still counts as a failed resource.
                        status = PacCacheManager.Instance.MoveExisting(fromPath, tmpFile) ? PacStatusCode.FETCH_SUCCESS : PacStatusCode.FETCH_NOT_NEEDED;
                    }
                    catch (Exception e)
                    {
                        // A move error is reported as FETCH_FAILURE, separate from the
                        // SERVICE_ERROR used for service and download errors.
                        fetcherThreadContext.GetLogger().Warn(e);
                        status = PacStatusCode.FETCH_FAILURE;
                    }
                }
                catch (Exception e)
                {
                    fetcherThreadContext.GetLogger().Warn(e);
                    status = PacStatusCode.SERVICE_ERROR;
                }
            }

            return status;
        }

        /// <summary>
        /// Performs one download in two timed steps. First it asks the model service for a signed
        /// URI for the resource, then it downloads that URI to tmpFile through the storage provider
        /// named in the storage configuration. Each step's duration is logged when a context is
        /// given.
        /// </summary>
        internal static void getSignedURIAndDownloadResources(IClientProxy<IModelService> downloadProxy, ServiceModelSessionToken sessionToken, ModelDataAccessToken dataAccessToken,
                                                              ModelDataResourceInfo resourceInfo, string tmpFile, IExecutionContext fetcherThreadContext)
        {
            Stopwatch sw = new Stopwatch();

            sw.Start();
            var uri = downloadProxy.Proxy.GetDataURI(sessionToken, dataAccessToken, resourceInfo);
            sw.Stop();
            if (fetcherThreadContext != null)
            {
                fetcherThreadContext.GetLogger().Info("Duration of " + sw.Elapsed + " to get URL for resourceInfo: " + resourceInfo);
            }

            sw.Reset();

            sw.Start();
            // Loaded once per process and reused after that; without a valid login this returns
            // null.
            var storageConfiguration = ModelPrefetcher.getRSStorageConfiguration(downloadProxy, fetcherThreadContext);

            IDataStorage storage = ProviderFactory.CreateProvider(storageConfiguration.ProviderName);
            IGetDataRequest request = new GetDataRequest()
            {
                Uri = uri
            };

            // Every configuration attribute is copied into the request metadata before the
            // download starts.
            foreach (var keyValuePair in storageConfiguration.Attributes)
            {
                request.Metadata.Add(keyValuePair.Key, keyValuePair.Value);
            }

            // Task.Run(...).Wait() blocks this thread until the async download finishes and wraps
            // any failure in AggregateException. That is the form Fetch inspects for a Forbidden
            // status.
            Task.Run(async () =>
            {
                await storage.GetFileAsync(request, tmpFile, default(CancellationToken)).ConfigureAwait(false);
            }).Wait();

            // The second duration covers loading the configuration, building the request and the
            // download itself.
            sw.Stop();
            if (fetcherThreadContext != null)
            {
                fetcherThreadContext.GetLogger().Info("Duration of " + sw.Elapsed + " to get resourceInfo: " + resourceInfo);
            }
        }

        /// <summary>
        /// Runs after a rollback fault. Over a streamed proxy it reads metadata for the range from
        /// pacFirstModelVer to ModelVersion.MaxModelVersion, removes cached versions that are
        /// missing from the returned map, and ends the read in finally. It returns null, so
        /// FetchStreams downloads nothing on that call, even though the already-ended token comes
        /// back through the out parameter.
        /// </summary>
        private ModelDataResourceMap handleModelRollback(ModelIdentity modelIdentity, CacheModelMetadata cacheMetadata, out ModelDataAccessToken accessToken)
        {
            fetcherObjContext.GetLogger().Info("PAC is switching to streamed proxy to download all resources.");

            using (IClientProxy<IModelService> downloadProxy = PacUtils.BuildStreamedClientProxy())
            {
                // When model is rolled back we don't know the model versions on cache folder, so we just sync to latest version
                ModelDataResourceMap versionMap = new ModelDataResourceMap();
                ServiceModelSessionToken streamedToken = new ServiceModelSessionToken(modelIdentity,
                                                                pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, System.Environment.MachineName,
                                                                System.Guid.NewGuid().ToString(), null, null, cacheMetadata.ProjectGuid);

                fetcherObjContext.GetLogger().Info("Calling BeginReadData");
                fetcherObjContext.GetLogger().Info(new Dictionary<string, object>()
                {
                    {"ModelGuid", modelIdentity.IdentityGUID.GUID},                    {"OperationGuid", streamedToken.OperationGUID}
                });

                accessToken = null;
                try
                {
                    bool isStreamedData = false;
                    // Reads metadata only; no resource data is downloaded in this method.
                    versionMap = downloadProxy.Proxy.BeginReadData(streamedToken, pacFirstModelVer, ModelVersion.MaxModelVersion, out accessToken,
                                                                   out isStreamedData, Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess.ReadDataOption.MetadataOnly);

                    // Delete the obsolete version folders.
                    ICacheModelManager cacheModelMgr = Autodesk.Revit.RS.Common.Client.Helper.PACHelper.GetCacheModelManager(Path.Combine(cacheMetadata.ProjectLocation, "PacCache"),
                                                                                                          modelIdentity.IdentityGUID.GUID,
                                                                                                          cacheMetadata.CacheLocations);
                    // FetchStreams holds the same lock while appending versions, so this removal
                    // never overlaps an append.
                    lock (PacCacheManager.versionFileLock)
                    {
                        cacheModelMgr.RemoveObsolete(versionMap);
                    }
                }
                catch (Exception e)
                {
                    // A failed read or cleanup is only logged; the finally block still ends any
                    // read that returned a token.
                    fetcherObjContext.GetLogger().Error(e);
                }
                finally
                {
                    try
                    {
                        if (accessToken != null)
                        {
                            EndReadData(cacheMetadata.ProjectGuid, modelIdentity, accessToken, downloadProxy);
                        }
                    }
                    catch (Exception ee)
                    {
                        fetcherObjContext.GetLogger().Warn(ee);
                    }

                    fetcherObjContext.GetLogger().Info("PAC finished downloading all resources from server.");
                }
            }

            return null;
        }

        /// <summary>
        /// Retries the same version range as the failed buffered read, this time over a streamed
        /// proxy. On success it returns the map and leaves the read open for FetchStreams to end.
        /// On failure it ends any read that produced a token and returns an empty map.
        /// </summary>
        private ModelDataResourceMap handleQuotaExceeded(string projectGuid, ModelIdentity modelIdentity, ModelVersion fromVer, ModelVersion toVer, out ModelDataAccessToken accessToken)
        {
            fetcherObjContext.GetLogger().Info("PAC is switching to streamed proxy to download version.");
            using (IClientProxy<IModelService> downloadProxy = PacUtils.BuildStreamedClientProxy())
            {
                accessToken = null;
                ModelDataResourceMap versionMap = new ModelDataResourceMap();
                ServiceModelSessionToken streamedToken = new ServiceModelSessionToken(modelIdentity,
                                pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, System.Environment.MachineName,
                                System.Guid.NewGuid().ToString(), null, null, projectGuid);

                try
                {
                    versionMap = BeginReadData(downloadProxy, fromVer, toVer, streamedToken, out accessToken);

                    fetcherObjContext.GetLogger().Info("PAC finished downloading resources from server.");
                }
                catch (Exception e)
                {
                    fetcherObjContext.GetLogger().Error(e);
                    if (accessToken != null)
                    {
                        EndReadData(projectGuid, modelIdentity, accessToken, downloadProxy);
                    }
                }

                return versionMap;
            }
        }

        /// <summary>
        /// Opens a metadata-only read for versions fromVer to toVer on the given proxy and returns
        /// the map from each version to its resources; the access token comes back through the out
        /// parameter. Exceptions are not caught here, so each caller decides how to handle each
        /// fault.
        /// </summary>
        private ModelDataResourceMap BeginReadData(IClientProxy<IModelService> clientProxy, ModelVersion fromVer, ModelVersion toVer, ServiceModelSessionToken sessionToken, out ModelDataAccessToken accessToken)
        {
            ModelDataResourceMap versionMap = new ModelDataResourceMap();
            accessToken = null;

            bool isStreamedData = false;
            fetcherObjContext.GetLogger().Info("Calling BeginReadData");
            fetcherObjContext.GetLogger().Info(new Dictionary<string, object>()
            {
                {"ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID},
                {"OperationGuid", sessionToken.OperationGUID},
            });

            versionMap = clientProxy.Proxy.BeginReadData(sessionToken, fromVer, toVer, out accessToken, out isStreamedData, Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess.ReadDataOption.MetadataOnly);

            fetcherObjContext.GetLogger().Info("Finished BeginReadData");
            fetcherObjContext.GetLogger().Info(new Dictionary<string, object>()
            {
                {"ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID},                {"OperationGuid", sessionToken.OperationGUID}
            });

            return versionMap;
        }

        /// <summary>
        /// Closes a read opened with accessToken, using a new session token with its own operation
        /// GUID. Without a proxy it builds a buffered one and disposes it after the call; a proxy
        /// that is passed in is used and left to its owner. A null token does nothing, and errors
        /// are logged rather than thrown, so calls from catch and finally blocks do not raise
        /// again.
        /// </summary>
        private void EndReadData(string projectGuid, ModelIdentity modelIdentity, ModelDataAccessToken accessToken, IClientProxy<IModelService> clientProxy = null)
        {
            if (accessToken != null)
            {
                try
                {
                    ServiceModelSessionToken sessionToken = new ServiceModelSessionToken(modelIdentity, pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, System.Environment.MachineName, System.Guid.NewGuid().ToString(), null, null, projectGuid);

                    fetcherObjContext.GetLogger().Info("Calling EndReadData");
                    fetcherObjContext.GetLogger().Info(new Dictionary<string, object>()
                    {
                        {"ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID},                        {"OperationGuid", sessionToken.OperationGUID}
                    });

                    if (clientProxy == null)
                    {
                        // Assigning the new proxy to the parameter changes only the local copy;
                        // the caller's argument is unaffected.
                        using (clientProxy = PacUtils.BuildBufferedClientProxy())
                        {
                            clientProxy.Proxy.EndReadData(sessionToken, accessToken, System.Guid.Empty);
                        }
                    }
                    else
                    {
                        clientProxy.Proxy.EndReadData(sessionToken, accessToken, System.Guid.Empty);
                    }

                    fetcherObjContext.GetLogger().Info("Finished EndReadData");
                    fetcherObjContext.GetLogger().Info(new Dictionary<string, object>()
                    {
                        {"ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID},                        {"OperationGuid", sessionToken.OperationGUID}
                    });
                }
                catch (Exception e)
                {
                    fetcherObjContext.GetLogger().Error(e);
                }
            }
        }

        /// <summary>
        /// Opens the read for the versions after the cache's latest recorded version and maps each
        /// known service fault to a recovery. An unauthorized or missing model empties the model's
        /// cache, a rollback resyncs the version folders, and a quota error retries over a streamed
        /// proxy. Any other error is logged, and an empty map with a null token is returned.
        /// </summary>
        private ModelDataResourceMap BeginReadDataSafely(ICacheModelManager pacCacheManager, ModelIdentity modelIdentity, CacheModelMetadata cacheMetadata, out ModelDataAccessToken accessToken)
        {
            using (IClientProxy<IModelService> clientProxy = PacUtils.BuildBufferedClientProxy())
            {
                ServiceModelSessionToken sessionToken = new ServiceModelSessionToken(modelIdentity, pacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, System.Environment.MachineName, System.Guid.NewGuid().ToString(), null, null, cacheMetadata.ProjectGuid);
                ModelDataResourceMap versionMap = new ModelDataResourceMap();
                ModelVersion latestClientVer = pacFirstModelVer;
                // With a recorded version the read starts from it and keeps its episode GUID;
                // otherwise it starts from pacFirstModelVer at version -1.
                if (pacCacheManager.LatestVersion != null)
                {
                    // latest version in version file
                    int latestVersionNumber = pacCacheManager.LatestVersion.Version.Version;
                    EpisodeGuid latestEpisodeGuid = pacCacheManager.LatestVersion.HistoryCheckInfo.LatestEpisodeGuid;

                    latestClientVer = new ModelVersion(new VersionNumber(latestVersionNumber),
                        new ModelHistoryCheckInfo(latestEpisodeGuid, sPreIntroductionClientModelId));
                }

                // determine the last version to query, put revision fetch limit upper bound into account
                ModelVersion newestClientVer = new ModelVersion(new VersionNumber(latestClientVer.Version.Version + PacCacheManager.Instance.RevisionFetchLimit),
                    new ModelHistoryCheckInfo(EpisodeGuid.Invalid, sPreIntroductionClientModelId));

                // The range spans RevisionFetchLimit versions past the start. Example: with latest
                // cached version 12 and a limit of 5, versions 12 to 17 are requested; an empty
                // cache with the same limit asks for -1 to 4.
                accessToken = null;
                try
                {
                    versionMap = BeginReadData(clientProxy, latestClientVer, newestClientVer, sessionToken, out accessToken);
                }
                catch (FaultException<UnauthorizedResourceFault>)
                {
                    // The cache folders are dumped without recreation and an empty map is
                    // returned, so FetchStreams fetches nothing.
                    fetcherObjContext.GetLogger().Info("User " + sessionToken.SSO_UserName + " is not authorized to access the model " + cacheMetadata.ModelGuid);
                    // clean up pac folder
                    DumpCacheModel(cacheMetadata, false);
                }
                catch (FaultException<ModelMissingFault>)
                {
                    fetcherObjContext.GetLogger().Info("Model " + cacheMetadata.ModelGuid + " was deleted! Start cleaning up PAC cache of this model.");
                    DumpCacheModel(cacheMetadata, false);
                }
                catch (FaultException<ModelIncompatibleRollbackFault>)
                {
                    // handleModelRollback ends its own read and returns null, so FetchStreams
                    // skips both the download loop and its own EndReadData call.
                    fetcherObjContext.GetLogger().Info("Model " + cacheMetadata.ModelGuid + " was rolled back! Start cleaning up PAC cache of the rolled-back versions.");
                    // clean up rolled-back versions in pac folder
                    versionMap = handleModelRollback(modelIdentity, cacheMetadata, out accessToken);
                }
                catch (QuotaExceededException)
                {
                    // The streamed retry keeps the same latestClientVer to newestClientVer range.
                    fetcherObjContext.GetLogger().Info("QuotaExceededException happened when calling BeginReadData API to download resources from version " + latestClientVer + " to " + newestClientVer);
                    // switch to streamed proxy
                    versionMap = handleQuotaExceeded(cacheMetadata.ProjectGuid, modelIdentity, latestClientVer, newestClientVer, out accessToken);
                }
                catch (Exception e)
                {
                    fetcherObjContext.GetLogger().Error(e);
                }

                return versionMap;
            }
        }

        /// <summary>
        /// Downloads the resources of one version and returns true only when every resource ends
        /// with FETCH_SUCCESS, whether it was downloaded now or its file was already in the episode
        /// folder. It first builds one fetch action per missing resource, then runs them through
        /// Parallel.Invoke, at most numberOfParallelTasks at a time. A null token or a null or
        /// empty resource list returns true with nothing done.
        /// </summary>
        internal bool ReadDataSafelyForOneVersion(ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList,
            CacheModelMetadata cacheMetadata, ModelIdentity modelIdentity, ModelDataAccessToken accessToken, EpisodeGuid episodeGuid)
        {
            bool success = true;

            if (accessToken != null && resourceList != null && resourceList.Count > 0)
            {
                List<Action> measureAndFetchAction = new List<Action>();
                // Each resource gets an OK entry before any action runs. The actions then only
                // replace values for existing keys, and when no error stopped the loop the final
                // check finds a key for every resource.
                Dictionary<ModelDataResourceInfo, PacStatusCode> resourcesFetched = new Dictionary<ModelDataResourceInfo, PacStatusCode>();

                foreach (KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata> item in resourceList)
                {
                    try
                    {
                        var updateResourceInfo = item.Key;
                        string fileName = updateResourceInfo.ResourceFileName;
                        List<string> locationsThatNeedFile = cacheMetadata.GetCacheModelResourceLocations(fileName);

                        // Each resource gets its own session token and operation GUID.
                        ServiceModelSessionToken sessionToken = new ServiceModelSessionToken(modelIdentity, pacUsername, PacAuth.Instance.OxygenUserId,
                            PacAuth.Instance.OxygenAccessToken, System.Environment.MachineName,
                            System.Guid.NewGuid().ToString(), null, null, cacheMetadata.ProjectGuid);

                        resourcesFetched.Add(item.Key, PacStatusCode.OK);

                        // An empty location list makes this index throw; the catch then marks the
                        // version as failed and stops building actions.
                        DirectoryInfo resourceFileDir = new DirectoryInfo(locationsThatNeedFile[0]);
                        // This is the same path Fetch moves its download to, so an existing file
                        // counts as already fetched for this episode.
                        var episodeDirStr = Path.Combine(resourceFileDir.Parent.FullName, episodeGuid.GUIDValue.GUID.ToString());
                        string fromPath = Path.Combine(episodeDirStr, resourceFileDir.Name);

                        // Skip download if resource already exists.
                        if (!File.Exists(fromPath))
                        {
                            // Each action gets its own child logging context and stores Fetch's
                            // status under its resource's key. Fetch does not run until
                            // Parallel.Invoke.
                            measureAndFetchAction.Add(() => resourcesFetched[item.Key] = Fetch(locationsThatNeedFile, sessionToken,
                                accessToken, updateResourceInfo, episodeGuid, fetcherObjContext.CreateChildContext()));
                        }
                        else
                        {
                            resourcesFetched[item.Key] = PacStatusCode.FETCH_SUCCESS;
                            fetcherObjContext.GetLogger().InfoFormat("Resource {0} already exists. Skip download.", fromPath);
                        }
                    }
                    catch (Exception e)
                    {
                        fetcherObjContext.GetLogger().Error(e);
                        // On error the remaining resources get no action. The actions already
                        // built still run in Parallel.Invoke below, but the version is reported as
                        // failed.
                        success = false;
                        break;
                    }
                }

                try
                {
                    // Blocks until every action finishes. Fetch catches its own download and move
                    // errors, so an exception here comes from outside Fetch's try blocks, such as
                    // building the proxy or the paths.
                    Parallel.Invoke(new ParallelOptions {MaxDegreeOfParallelism = numberOfParallelTasks}, measureAndFetchAction.ToArray());
                }
                catch (Exception e)
                {
                    fetcherObjContext.GetLogger().Error(e);
                    success = false;
                }

                if (success)
                {
                    foreach (KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata> item in resourceList)
                    {
                        // FETCH_NOT_NEEDED, FETCH_FAILURE, SERVICE_ERROR and INVALID_ARGUMENT all
                        // fail the version, and FetchStreams then stops at it.
                        if (resourcesFetched[item.Key] != PacStatusCode.FETCH_SUCCESS)
                        {
                            success = false;
                            break;
                        }
                    }
                }
            }

            return success;
        }
    }
}
