/*
 * Downloads model resources through signed URIs. Each resource is fetched into a temporary file,
 * then handed to the cache manager to move into place, and the outcome is reported as a
 * PacStatusCode. The constructor builds a signed URI cache for a list of resources. Download takes
 * the URI from that cache or, on a miss, asks the model service for one. It fetches the bytes
 * through a data storage provider chosen by region. When storage answers 403 Forbidden, it
 * refreshes the cache and tries once more. DownloadBatch runs Download for many resources in
 * parallel and records each status in a shared dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Http;
using Autodesk.Extensions;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Autodesk.RevitServer.Storage;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    /// <summary>
    /// Helps with downloading resources using signed URL
    /// </summary>
    [SuppressMessage("Design", "AV2310:Avoid using underscores in variable, parameter and field names", Justification = "IoC")]
    public class ResourceDownloadHelper
    {
        private readonly IFileSystem _fileSystem;
        private readonly ModelDataAccessToken _dataAccessToken;
        /// <summary>
        /// Built once in the constructor and shared by every download this helper runs, including
        /// the parallel ones in DownloadBatch.
        /// </summary>
        private readonly ISignedUriCache _signedDataUriCache;
        private readonly IModelServiceClientProvider _clientProvider;
        private readonly ICacheManager _cacheManager;
        private readonly ILog _logger;
        private readonly ICloudConfigClient _cloudConfigClient;
        private readonly IDataStorageProvider _dataStorageProvider;

        /// <summary>
        /// Only the factory is null-checked; the other dependencies are stored as given. The signed
        /// URI cache is created from the given resource list and access token.
        /// </summary>
        public ResourceDownloadHelper(List<ModelDataResourceInfo> resources,
                                      ModelDataAccessToken accessToken,
                                      ILog logger,
                                      IModelServiceClientProvider clientProvider,
                                      ISignedUriCacheFactory signedUriCacheFactory,
                                      ICacheManager cacheManager,
                                      ICloudConfigClient configClient,
                                      IDataStorageProvider dataStorageProvider,
                                      IFileSystem fileSystem)
        {
            Check.IsNotNull(signedUriCacheFactory, "signedUriCacheFactory");

            _dataAccessToken = accessToken;
            _logger = logger;
            _clientProvider = clientProvider;
            _signedDataUriCache = signedUriCacheFactory.CreateSignedUriCache(resources, accessToken);
            _cacheManager = cacheManager;
            _cloudConfigClient = configClient;
            _dataStorageProvider = dataStorageProvider;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Downloads a resource using a signed URL
        /// </summary>
        /// <param name="resourceToDownload">Resource to download</param>
        public PacStatusCode Download(ResourceToDownload resourceToDownload)
        {
            var result = PacStatusCode.Ok;
            // The checks are null-lifted: a null resource or location list makes Count null and
            // the comparison false. That case, an empty list, or a missing access token, session
            // token or resource info returns InvalidArgument before anything touches the file
            // system.
            if (!(resourceToDownload?.LocationsThatNeedFile?.Count >= 1) ||
                _dataAccessToken == null ||
                resourceToDownload.SessionToken == null||
                resourceToDownload.ResourceInfo == null)
            {
                return PacStatusCode.InvalidArgument;
            }

            // Only the first location is used. Example: first location /cache/abc with episode
            // guid G gives cache item /cache/G/abc and temp file /cache/G/abc.tmp. These steps run
            // outside the try, so an exception here reaches the caller rather than becoming a
            // status code.
            string firstCachePath = resourceToDownload.LocationsThatNeedFile[0];
            IDirectoryInfo firstAttemptFolder = _fileSystem.DirectoryInfo.New(firstCachePath);
            string cachePath = firstAttemptFolder.Parent.FullName;
            string cacheItemPath = _fileSystem.Path.Combine(cachePath,
                                                            resourceToDownload.EpisodeGuid.GUIDValue.GUID.ToString(),
                                                            firstAttemptFolder.Name);
            string tmpFile = cacheItemPath + ".tmp";

            try
            {
                _logger.Info($"Retrieving tmp file");
                _logger.Info(new Dictionary<string, object>()
                {
                    { "ModelGuid", resourceToDownload.SessionToken.ModelIdentity.IdentityGUID.GUID },
                    { "OperationGuid", resourceToDownload.SessionToken.OperationGUID },
                });
                try
                {
                    // This handler sees failures from the storage fetch, which arrive wrapped in
                    // AggregateException. GetSignedURI rethrows service errors unwrapped, so those
                    // go straight to the outer catch without a cache refresh.
                    GetCachedSignedURIAndDownloadResource(resourceToDownload, tmpFile);
                }
                catch (AggregateException exception)
                {
                    // Wrapped failures can nest, so the loop follows InnerException down to the
                    // deepest exception before testing it.
                    Exception innerException = exception;
                    Exception lastInnerException = exception.InnerException;
                    while (lastInnerException != null)
                    {
                        innerException = lastInnerException;
                        lastInnerException = innerException.InnerException;
                    }

                    // Only a 403 Forbidden at the deepest level is treated as an expired signed
                    // URI. The cache is then refreshed and the download retried once, and a
                    // failure on that retry falls to the outer catch. Any other exception is
                    // rethrown and ends as ServiceError.
                    if (innerException is HttpRequestStatusException ex &&
                        ex.StatusCode == HttpStatusCode.Forbidden)
                    {
                        _logger.Debug($"SignedUri is expired. Refreshing URI cache. Resource is {resourceToDownload.ResourceInfo}");
                        _signedDataUriCache.RefreshCache(resourceToDownload.SessionToken, null);
                        GetCachedSignedURIAndDownloadResource(resourceToDownload, tmpFile);
                    }
                    else
                    {
                        throw;
                    }
                }

                _logger.Info($"Retrieved tmp file");
                _logger.Info(new Dictionary<string, object>()
                {
                    { "ModelGuid", resourceToDownload.SessionToken.ModelIdentity.IdentityGUID.GUID },
                    { "OperationGuid", resourceToDownload.SessionToken.OperationGUID },
                });

                try
                {
                    // True means the temp file was moved into place, giving
                    // ResourcesDownloadedAndCached. False means another process had already cached
                    // the item. An exception here maps to FetchFailure, which keeps move failures
                    // apart from download failures.
                    result = _cacheManager.MoveExisting(cacheItemPath, tmpFile)
                                 ? PacStatusCode.ResourcesDownloadedAndCached
                                 : PacStatusCode.ResourceCachedByAnotherProcess;
                }
                catch (Exception exception)
                {
                    _logger.Warn(exception);
                    result = PacStatusCode.FetchFailure;
                }
            }
            catch (Exception exception)
            {
                // Covers download failures, rethrown non-403 errors and a failed retry. All are
                // reported as ServiceError instead of being thrown to the caller.
                _logger.Warn(exception);
                result = PacStatusCode.ServiceError;
            }
            return result;
        }

        /// <summary>
        /// Downloads multiple resources using signed URL in multiple parallel tasks
        /// </summary>
        /// <param name="resourcesToDownload">A set of resources to download</param>
        /// <param name="numberOfParallelTasks">Number of parallel tasks that are used for download</param>
        /// <param name="downloadResults">The resulting resource download status</param>
        public void DownloadBatch(List<ResourceToDownload> resourcesToDownload, ConcurrentDictionary<ModelDataResourceInfo, PacStatusCode> downloadResults, int numberOfParallelTasks)
        {
            // Each action ignores the resource it was built from and dequeues the next item from a
            // shared queue. There are as many actions as items, so every item is taken exactly
            // once. Results are keyed by ResourceInfo, so items with equal ResourceInfo keep only
            // the status written last.
            var queue = new ConcurrentQueue<ResourceToDownload>(resourcesToDownload);
            var tasks = resourcesToDownload.Select(resource => (Action)(() =>
            {
                if (queue.TryDequeue(out var resourceToDownload))
                {
                    // Single download request failure does not stop the others
                    var result = Download(resourceToDownload);
                    downloadResults[resourceToDownload.ResourceInfo] = result;
                }
                else
                {
                    // Reached only when the queue holds fewer items than there are actions.
                    _logger.Warn("DownloadBatch TryDequeue fail");
                }
            }));

            // Execute Parallel tasks
            _logger.Info($"Start DownloadBatch {tasks.Count()} resources");

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // MaxDegreeOfParallelism caps how many downloads run at once and must be positive or
            // -1, or ParallelOptions throws. Parallel.Invoke returns only after every action has
            // finished.
            var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = numberOfParallelTasks };
            Parallel.Invoke(parallelOptions, tasks.ToArray());
            stopWatch.Stop();

            // tasks is a deferred Select, so each Count() enumerates it again; the value equals
            // the size of the input list.
            _logger.Info($"Finish DownloadBatch of {stopWatch.Elapsed} to {tasks.Count()} resources");
        }

        internal void GetCachedSignedURIAndDownloadResource(ResourceToDownload resourceToDownload,
                                                            string tmpFile)
        {
            // The cached URI is preferred. When the lookup returns null, GetSignedURI asks the
            // model service for a fresh one.
            Uri uri = _signedDataUriCache.GetResourceUri(resourceToDownload.ResourceInfo, resourceToDownload.SessionToken) ??
                      GetSignedURI(resourceToDownload);

            var request = new GetDataRequest()
            {
                Uri = uri
            };

            // The region comes from the session token's model location, or PacUtils.DefaultRegion
            // when none is set. Cloud config maps that region to the name of a storage provider.
            string providerName = _cloudConfigClient.GetDataStorageProviderName(resourceToDownload.SessionToken.ModelLocation?.Region ?? PacUtils.DefaultRegion);
            IDataStorage provider = _dataStorageProvider.GetStorageProvider(providerName);

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // Task.Run followed by Wait blocks this thread until the file is written. Failures
            // surface wrapped in AggregateException, which Download unwraps.
            Task.Run(async () =>
            {
                await provider.GetFileAsync(request, tmpFile)
                              .ConfigureAwait(false);
            }).Wait();
            stopWatch.Stop();

            _logger.Info($"Duration of {stopWatch.Elapsed} to Download item by signed URL for resourceInfo: {resourceToDownload.ResourceInfo}");
            // This line runs only after a successful fetch, so a cached URI serves at most one
            // completed download. A failed fetch skips it and leaves the entry for the refresh
            // path in Download.
            _signedDataUriCache.RemoveResource(resourceToDownload.ResourceInfo); // Remove to make sure we do not keep expired URLs
        }

        internal Uri GetSignedURI(ResourceToDownload resourceToDownload)
        {
            _logger.Warn($"Signed URI cache missed. Reading SignedURI for single resource {resourceToDownload.ResourceInfo}");
            string modelRegion = resourceToDownload.SessionToken.ModelLocation?.Region ?? PacUtils.DefaultRegion;
            var stopWatch = new Stopwatch();
            Uri uri;
            // A buffered proxy is built for the model's region and disposed after this one
            // request. This method does not add the returned URI to the signed URI cache.
            using (IClientProxy<IModelService> proxy = _clientProvider.BuildBufferedClientProxy(modelRegion))
            {
                stopWatch.Start();
                // GetAwaiter().GetResult() blocks until the service answers and rethrows its
                // exception unwrapped, not as AggregateException.
                uri = proxy.Proxy.GetDataURIAsync((ServiceModelSessionToken)resourceToDownload.SessionToken,
                                                  _dataAccessToken,
                                                  resourceToDownload.ResourceInfo).ConfigureAwait(false).GetAwaiter().GetResult();
                stopWatch.Stop();
            }

            _logger.Info($"Duration of {stopWatch.Elapsed} to Download item by signed URL for resourceInfo: {resourceToDownload.ResourceInfo}");
            return uri;
        }
    }

    /// <summary>
    /// Identifies instance of <see cref="ModelDataResourceInfo"/> for certain version of model from certain URL.
    /// </summary>
    internal class SignedUriCacheEntry
    {
        /// <summary>
        /// Pairs a resource with its signed URI. ResourceInfo is fixed once constructed, while Uri
        /// stays settable.
        /// </summary>
        public SignedUriCacheEntry(ModelDataResourceInfo resourceInfo, Uri uri)
        {
            ResourceInfo = resourceInfo;
            Uri = uri;
        }

        /// <summary>
        /// Model resource which represents single item from some model
        /// </summary>
        public ModelDataResourceInfo ResourceInfo { get; private set; }

        /// <summary>
        /// URI to retrieve cached model item
        /// </summary>
        public Uri Uri { get; set; }
    }

    /// <summary>
    /// Represents a resource details used for download
    /// </summary>
    public class ResourceToDownload
    {
        /// <summary>
        /// A specific resource that need to be downloaded
        /// </summary>
        public ModelDataResourceInfo ResourceInfo { get; set; }
        /// <summary>
        /// The locations pad of the file that needs to be downloaded
        /// </summary>
        public List<string> LocationsThatNeedFile { get; set; }
        /// <summary>
        /// Model service session token
        /// </summary>
        public ServiceModelSessionToken SessionToken { get; set; }
        /// <summary>
        /// Type representing single GUID value
        /// </summary>
        public EpisodeGuid EpisodeGuid { get; set; }
    }
}
