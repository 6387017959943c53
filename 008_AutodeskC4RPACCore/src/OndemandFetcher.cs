/*
 * Downloads one model's version resources on demand from the model service into the local cache.
 * BeginReadData opens a read from the fetcher's fixed version up to the latest one and keeps the
 * returned access token. ReadData uses that token to fetch each resource of a version into an
 * episode-named subfolder, skipping files that already exist. EndReadData closes the read, so the
 * three must be called in that order. Stream names reported by the host are collected alongside,
 * and ReadData raises a flag when one of them shows up among the resources it fetches.
 */
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
using Autodesk.C4R.PAC.Core.Exceptions;
using Autodesk.C4R.PAC.Core.ResourceDownload;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Revit.RS.Common.Client.Helper;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.IO.Abstractions;

namespace Autodesk.C4R.PAC.Core
{
    using DataResourceMap = SortedDictionary<ModelDataResourceInfo, ModelDataResourceMetadata>;

    public class OndemandFetcher : IOndemandFetcher
    {
        /// <summary>
        /// Fixed user name put into every session token this class builds; the signed-in user's id
        /// comes separately from _pacAuth.
        /// </summary>
        private static readonly string PacUsername = "PAC_Ondemand";
        private readonly Maybe<string> _versionUrn;
        private readonly ModelIdentity _modelIdentity;
        private readonly Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelVersion _modelVersion;
        private readonly IPacAuth _pacAuth;
        private readonly IModelServiceClientProvider _clientProvider;
        private readonly ISignedUriCacheFactory _cacheFactory;
        private readonly ICacheManager _cacheManager;
        private readonly ILog _logger;
        private readonly ICloudConfigClient _cloudConfigClient;
        private readonly IDataStorageProvider _dataStorageProvider;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Set by BeginReadData and read by ReadData and EndReadData; it stays null until a
        /// BeginReadData call succeeds.
        /// </summary>
        private ModelDataAccessToken _accessToken;
        /// <summary>
        /// Only ever set to true, so once ReadData meets a host-requested stream the fetcher
        /// reports convergence for the rest of its life.
        /// </summary>
        private bool _foundStreamDownloadedByRevit = false;

        /// <summary>
        /// A concurrent bag, because names arrive from host activity events while ReadData may be
        /// scanning them on another thread.
        /// </summary>
        private readonly ConcurrentBag<string> _streamsDownloadedByRevit = new ConcurrentBag<string>();
        public OndemandFetcher(ILog logger, string projectGuid, string modelGuid, string majorVersion, string minorVersion, string episodeGuid, string clientModelGuid, string readOption, string region,
            Maybe<string> versionUrn, IPacAuth pacAuth, IModelServiceClientProvider clientProvider, ISignedUriCacheFactory cacheFactory, ICacheManager cacheManager, ICloudConfigClient configClient, IDataStorageProvider storageProvider, IFileSystem fileSystem)
        {
            _logger = logger;
            ProjectGuid = projectGuid;
            ModelGuid = modelGuid;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            EpisodeGuid = episodeGuid;
            ClientModelGuid = clientModelGuid;
            ReadOption = readOption;
            Region = region;
            _versionUrn = versionUrn;
            _pacAuth = pacAuth;
            _clientProvider = clientProvider;
            _cacheFactory = cacheFactory;
            _cacheManager = cacheManager;
            _dataStorageProvider = storageProvider;
            _cloudConfigClient = configClient;
            // Guid.Parse, new Guid and Convert.ToInt32 throw on malformed strings, so a bad GUID
            // or a non-numeric version part fails construction here rather than at the first
            // request.
            _modelIdentity = new ModelIdentity(new GUIDValue(Guid.Parse(modelGuid)));
            _modelVersion = new Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelVersion(
                new VersionNumber(Convert.ToInt32(majorVersion), Convert.ToInt32(minorVersion)),
                new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(new Guid(episodeGuid))), new GUIDValue(new Guid(clientModelGuid))));
            _fileSystem = fileSystem;
        }

        public string ProjectGuid { get; }
        public string ModelGuid { get; }
        public string MajorVersion { get; }
        public string MinorVersion { get; }
        public string EpisodeGuid { get; }
        public string ClientModelGuid { get; }
        public string ReadOption { get; }
        public string Region { get; }
        public void AddStreamDownloadedByRevit(string stream)
        {
            try
            {
                _streamsDownloadedByRevit.Add(stream);
            }
            catch (Exception e)
            {
                _logger.Warn(e);
            }
        }
        public bool HasConvergedWithRevitSync()
        {
            return _foundStreamDownloadedByRevit;
        }

        /// <summary>
        /// Opens the read of the model's versions from this fetcher's version on, in the fetcher's
        /// read option (an unknown one reads episodes).
        /// </summary>
        public ModelDataResourceMap BeginReadData()
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric strings, so a
            // differently cased name falls back to UpdateEpisodes while a number such as "3" is
            // accepted as-is even if no member has that value.
            if (!Enum.TryParse(ReadOption, out ReadDataOption readOption))
            {
                readOption = ReadDataOption.UpdateEpisodes;
            }

            // A fresh buffered proxy for the region is built for each call and disposed when the
            // request finishes.
            using (var clientProxy = _clientProvider.BuildBufferedClientProxy(Region))
            {
                // Blocks on the async call; GetAwaiter().GetResult() rethrows the service's
                // exception directly rather than wrapped in an AggregateException, and on failure
                // _accessToken keeps its previous value.
                var response = clientProxy.Proxy.BeginReadDataAsync(new BeginReadDataRequestMessage
                {
                    SessionToken = CreateSessionToken(),
                    RequestedVersionFrom = _modelVersion,
                    RequestedVersionTo = Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelVersion.MaxModelVersion,
                    ReadOption = readOption
                }).GetAwaiter().GetResult();
                _accessToken = response.DataAccessToken;
                return response.ModelDataResourceMap;
            }
        }

        /// <summary>
        /// Downloads the version's resources into its episode folder. Meeting a stream the host has
        /// already asked for means the host's own sync has caught up.
        /// </summary>
        public void ReadData(ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList, CacheModelMetadata cacheMetadata, EpisodeGuid episodeGuid)
        {
            // One helper serves the whole version; it is seeded with the keys of every resource in
            // the list and carries the access token from BeginReadData.
            var helper = new ResourceDownloadHelper(resourceList.Select(r => r.Key).ToList(), _accessToken, _logger,
                _clientProvider, _cacheFactory, _cacheManager, _cloudConfigClient, _dataStorageProvider, _fileSystem);
            foreach (var resource in resourceList)
            {
                // Contains on a ConcurrentBag is a linear scan. The flag is raised, but the
                // resource is still downloaded, and the caller decides when to stop.
                if (_streamsDownloadedByRevit.Contains(resource.Key.ResourceFileName))
                {
                    _foundStreamDownloadedByRevit = true;
                }

                // Only the first cache location decides the target path, and an empty list makes
                // the indexing throw. Example: first location C:\cache\M\a.dat and episode G give
                // C:\cache\M\G\a.dat as the file checked for existence.
                var locations = cacheMetadata.GetCacheModelResourceLocations(resource.Key.ResourceFileName);
                var location = _fileSystem.FileInfo.New(locations[0]);
                var streamFileName = _fileSystem.Path.Combine(location.DirectoryName, episodeGuid.GUIDValue.GUID.ToString(), location.Name);
                var sessionToken = CreateSessionToken();
                // Each resource gets its own token, pointed at OSS storage in this fetcher's
                // region with empty location fields.
                sessionToken.ModelLocation = new ModelLocation(string.Empty, string.Empty, ModelLocationType.OSS, Region);
                // Exceptions from the download or from the trim check propagate, so the remaining
                // resources of this version are skipped.
                DonwloadFileStreamIfNotExist(helper, streamFileName, new ResourceToDownload
                {
                    EpisodeGuid = episodeGuid,
                    LocationsThatNeedFile = locations,
                    ResourceInfo = resource.Key,
                    SessionToken = sessionToken
                });
            }
        }

        /// <summary>
        /// Closes the read BeginReadData opened, if it opened one.
        /// </summary>
        public void EndReadData()
        {
            // Returns without a call when BeginReadData never stored a token, or when the service
            // answered with its no-update token, recognised by its access GUID.
            if (_accessToken == null || _accessToken.AccessGuid == ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid)
            {
                return;
            }

            using (var clientProxy = _clientProvider.BuildBufferedClientProxy(Region))
            {
                clientProxy.Proxy.EndReadDataAsync(CreateSessionToken(), _accessToken, Guid.Empty).GetAwaiter().GetResult();
            }
        }

        private ServiceModelSessionToken CreateSessionToken()
        {
            // Every token carries a newly generated GUID string and the user id last recorded by
            // _pacAuth; the version URN is added only when one was supplied.
            var sessionToken = new ServiceModelSessionToken(_modelIdentity, PacUsername, _pacAuth.OxygenUserId, string.Empty,
                Environment.MachineName, Guid.NewGuid().ToString(), imsAuthKey: null, imsUserId: null, projectGuid: ProjectGuid);
            if (_versionUrn.HasValue)
            {
                sessionToken.ModelVersionUrn = _versionUrn.Value;
            }
            return sessionToken;
        }

        private void DonwloadFileStreamIfNotExist(ResourceDownloadHelper resourceDownloadHelper, string streamFileName, ResourceToDownload resourceToDownload)
        {
            // Existence is checked on the episode-folder path, not on the locations handed to the
            // helper.
            if (!_fileSystem.File.Exists(streamFileName))
            {
                resourceDownloadHelper.Download(resourceToDownload);
            }
            else
            {
                _logger.Info($"Resource {streamFileName} already exists. Skip download.");
            }
            // Was the model trimmed while we were sleeping?
            if (_cacheManager.ModelWasTrimmed(ModelGuid))
            {
                throw new ModelWasTrimmedException(ModelGuid);
            }
        }
    }
}
