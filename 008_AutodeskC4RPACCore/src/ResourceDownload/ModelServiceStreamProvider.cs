/*
 * Supplies what resource downloads need: storage objects looked up by provider name, and a cache
 * of signed resource URIs fetched in batches from the model service. DataStorageProvider builds
 * each supported storage on first request and returns that same instance afterwards.
 * SignedUriCache starts with one URI-less entry per resource. GetResourceUri calls RefreshCache
 * when its entry has no URI yet, and RefreshCache fills up to 50 entries per service call, at most
 * once every 30 seconds unless forced. All cache state is read and written under one lock.
 */
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.ResourceDownload;
using Autodesk.C4R.PAC.Core.ResourceDownload.Extensions;
using Autodesk.Extensions;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.RevitServer.Storage;
using Autodesk.RevitServer.Storage.FileSystem;
using Autodesk.RevitServer.Storage.S3;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    public class DataStorageProvider : IDataStorageProvider
    {
        /// <summary>
        /// Keyed by the exact provider name, so lookups are case-sensitive; each instance is kept
        /// for this provider's lifetime.
        /// </summary>
        private readonly Dictionary<string, IDataStorage> _storageDict = new Dictionary<string, IDataStorage>();

        public IDataStorage GetStorageProvider(string providerName)
        {
            if (_storageDict.TryGetValue(providerName, out var storage))
            {
                return storage;
            }
            switch (providerName)
            {
                case "fileSystem":
                    var fileSystemDataStorage = new FileSystemDataStorage();
                    _storageDict["fileSystem"] = fileSystemDataStorage;
                    return fileSystemDataStorage;
                case "S3":
                    var s3DataStorage = new S3DataStorage(new StreamHasher(S3HashingAlgorithm.Sha256));
                    _storageDict["S3"] = s3DataStorage;
                    return s3DataStorage;
                default:
                    // Any other name ends here, including a different casing such as "s3".
                    throw new ArgumentException("Only S3 and fileSystem providers are supported");
            }
        }
    }

    public class SignedUriCache : ISignedUriCache
    {
        /// <summary>
        /// One slot per resource: Uri stays null until a refresh finds a URI for it, and a later
        /// refresh that lacks the key keeps the previous value.
        /// </summary>
        private class SignedUriCacheEntry
        {
            public ModelDataResourceInfo ResourceInfo { get; }
            public Uri Uri { get; set; }

            public SignedUriCacheEntry(ModelDataResourceInfo resourceInfo, Uri uri)
            {
                ResourceInfo = resourceInfo;
                Uri = uri;
            }
        }


        /// <summary>
        /// Upper bound on the resources sent in one GetDataURIsListAsync call.
        /// </summary>
        private const int BatchSize = 50;
        private readonly ILog _logger;
        private readonly IModelServiceClientProvider _clientProvider;
        private readonly ModelDataAccessToken _accessToken;
        private readonly List<SignedUriCacheEntry> _cacheEntries;
        /// <summary>
        /// Null until the first refresh completes, so the first refresh always reaches the service.
        /// </summary>
        private DateTime? _lastUpdated;

        /// <summary>
        /// A refresh that is not forced returns at once if the last one finished under 30 seconds
        /// ago. For example, a call 20 seconds after it does nothing.
        /// </summary>
        private readonly TimeSpan _cacheTtl = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Monitor locks are re-entrant, so GetResourceUri can call RefreshCache while already
        /// holding this lock.
        /// </summary>
        private readonly object _lock = new object();

        public SignedUriCache(IEnumerable<ModelDataResourceInfo> resources, ModelDataAccessToken accessToken, ILog logger, IModelServiceClientProvider clientProvider)
        {
            _cacheEntries = new List<SignedUriCacheEntry>();
            _accessToken = accessToken;
            _logger = logger;
            _clientProvider = clientProvider;

            foreach (var resource in resources)
            {
                _cacheEntries.Add(new SignedUriCacheEntry(resource, null));
            }
        }

        public Uri GetResourceUri(ModelDataResourceInfo resource, ServiceModelSessionToken sessionToken)
        {
            lock (_lock)
            {
                // Single throws if the resource was never added, was removed, or matches twice;
                // matching uses the == operator of ModelDataResourceInfo.
                var entry = _cacheEntries.Single(i => i.ResourceInfo == resource);
                if (entry.Uri == null)
                {
                    // The forced refresh includes this resource, but it can still return null if the
                    // service returns no URI for it.
                    RefreshCache(sessionToken, resource);
                    entry = _cacheEntries.Single(i => i.ResourceInfo == resource);
                }

                return entry.Uri;
            }
        }

        public void RemoveResource(ModelDataResourceInfo resource)
        {
            lock (_lock)
            {
                // Throws like GetResourceUri when the resource is absent; removing entries moves
                // later ones into the first 50 taken by RefreshCache.
                var entryToRemove = _cacheEntries.Single(entry => entry.ResourceInfo == resource);
                _cacheEntries.Remove(entryToRemove);
            }
        }

        public void RefreshCache(ServiceModelSessionToken sessionToken, ModelDataResourceInfo resourceToForceUpdate = null)
        {
            lock (_lock)
            {
                // Forcing applies only when the named resource still has no URI; one that already
                // has a URI gets no extra call.
                var forceRefresh = resourceToForceUpdate != null &&
                                   _cacheEntries.Single(c => c.ResourceInfo == resourceToForceUpdate).Uri == null;

                if (_lastUpdated.HasValue && _lastUpdated + _cacheTtl > DateTime.UtcNow && !forceRefresh)
                {
                    return;
                }

                // Falls back to PacUtils.DefaultRegion when the session token has no model
                // location or no region.
                var region = sessionToken.ModelLocation?.Region ?? PacUtils.DefaultRegion;
                // Takes the first 50 entries in list order; a forced resource outside them takes the
                // last slot, and other later entries are reached as callers remove earlier ones.
                List<SignedUriCacheEntry> batch = _cacheEntries.Take(BatchSize).ToList();
                // Example: with 120 entries and the forced resource at position 80, the batch is
                // positions 0–49 with 49 replaced by 80, so position 49 is skipped this round.
                if (forceRefresh && !batch.Any(c => c.ResourceInfo == resourceToForceUpdate))
                {
                    batch[batch.Count - 1] = _cacheEntries.Single(c => c.ResourceInfo == resourceToForceUpdate);
                }
                _logger.Debug($"Start refresh Signed URI Cache. Batch size is {batch.Count}. Force refresh = {forceRefresh}");

                var timer = new System.Diagnostics.Stopwatch();
                timer.Start();
                var resources = batch.Select(r => r.ResourceInfo).ToList();
                using (var client = _clientProvider.BuildBufferedClientProxy(region))
                {
                    // Blocks on the async call; the returned map is keyed by GetResourceInfoKey of
                    // each requested resource.
                    IDictionary<string, Uri> signedUris = client.Proxy.GetDataURIsListAsync(sessionToken, _accessToken, resources).ConfigureAwait(false).GetAwaiter().GetResult();
                    batch.ForEach(r =>
                    {
                        if (signedUris.TryGetValue(r.ResourceInfo.GetResourceInfoKey(), out var uri))
                        {
                            r.Uri = uri;
                        }
                        else
                        {
                            _logger.Warn($"Unable to find URI for resource {r.ResourceInfo} in DataURIsList");
                        }
                    });
                }
                timer.Stop();
                _logger.Debug($"Finish refreshing Signed URI Cache in {timer.Elapsed}");
                // Set after every completed call, even when some URIs were missing; those entries
                // are retried through a forced refresh or once the 30 seconds pass.
                _lastUpdated = DateTime.UtcNow;
            }
        }
    }
}
