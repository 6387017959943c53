using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Exceptions;
using Autodesk.C4R.PAC.Core.ResourceDownload;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Revit.RS.Common.Client.Helper;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ProjectAccess;
using Autodesk.Revit.RS.Common.ClientServer.Interfaces;
using BCGWCFHttp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.IO.Abstractions;

namespace Autodesk.C4R.PAC.Core
{
    using DataResourceMap = SortedDictionary<ModelDataResourceInfo, ModelDataResourceMetadata>;

    /// <summary>
    /// Downloads one model version's streams on demand. It stops early once the streams Revit
    /// itself requested show that both are fetching the same data.
    /// </summary>
    public class OndemandFetcher : IOndemandFetcher
    {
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

        private ModelDataAccessToken _accessToken;
        private bool _foundStreamDownloadedByRevit = false;

        /// <summary>
        /// A concurrent bag is used because Revit events add to it from another thread while the
        /// download loop runs.
        /// </summary>
        private readonly ConcurrentBag<string> _streamsDownloadedByRevit = new ConcurrentBag<string>();
        /// <summary>
        /// The GUID and version strings are parsed here, so a malformed value throws a
        /// FormatException from the constructor.
        /// </summary>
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
        /// <summary>
        /// Becomes true only when a stream that Revit downloaded is found. OndemandStrategy checks
        /// it before each version so it can stop early.
        /// </summary>
        public bool HasConvergedWithRevitSync()
        {
            return _foundStreamDownloadedByRevit;
        }

        /// <summary>
        /// An existing file is never downloaded again. The trim check runs after either branch so a
        /// model that was trimmed mid-download is caught.
        /// </summary>
        private void DonwloadFileStreamIfNotExist(ResourceDownloadHelper resourceDownloadHelper, string streamFileName, ResourceToDownload resourceToDownload)
        {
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
