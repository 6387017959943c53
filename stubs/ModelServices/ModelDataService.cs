// Stand-in for the cloud model service's data reads, which the cache service core (008) makes through IModelService
// and which can't be reached here: in process, served by the proxy factory at the address of a region's model
// endpoint (ProxyProvider.Serve). It holds the models a caller stored, each with its versions numbered from 1, each
// with its episode, its version URN and its resources, whose content it writes under its storage folder. It answers
// from them: the begin and end of a read of the versions after the one read from (up to the requested one, or the one
// the session's version URN names) with an access token, the file: URIs of the resources read (what the fileSystem
// storage reads), and the faults the reads meet: a user the model doesn't allow, a model missing, and a version read
// from that the model no longer has (rolled back). The next calls may be made to fail as a lost connection does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;

namespace ModelServices
{
    public class ModelDataService : IModelService
    {
        private class Version
        {
            public int Number;
            public Guid Episode;
            public string Urn;
            public List<ModelDataResourceInfo> Resources;
        }

        private class Model
        {
            public readonly List<Version> Versions = new List<Version>();
            public readonly HashSet<string> Users = new HashSet<string>();
        }

        private readonly string _storage;
        private readonly Dictionary<Guid, Model> _models = new Dictionary<Guid, Model>();
        private readonly HashSet<Guid> _openReads = new HashSet<Guid>();
        private int _failures;

        /// <param name="storageFolder">Where the resources' content is kept.</param>
        public ModelDataService(string storageFolder)
        {
            _storage = storageFolder;
        }

        /// <summary>
        ///     Adds the model's next version with its resources (file name and content); returns its number.
        /// </summary>
        public int AddVersion(Guid model, Guid episode, IDictionary<string, string> resources, string urn = null)
        {
            lock (_models)
            {
                if (!_models.TryGetValue(model, out var stored))
                {
                    _models[model] = stored = new Model();
                }
                var number = stored.Versions.Count == 0 ? 1 : stored.Versions.Last().Number + 1;
                var infos = new List<ModelDataResourceInfo>();
                foreach (var resource in resources)
                {
                    var path = ResourcePath(model, number, resource.Key);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, resource.Value);
                    infos.Add(new ModelDataResourceInfo
                    {
                        Revision = number,
                        ResourceId = new ResourceId { ResourceNumber = infos.Count, ResourceType = "stream" },
                        ResourceFileName = resource.Key
                    });
                }
                stored.Versions.Add(new Version { Number = number, Episode = episode, Urn = urn, Resources = infos });
                return number;
            }
        }

        /// <summary>
        ///     Only these users may read the model.
        /// </summary>
        public void AllowOnly(Guid model, params string[] users)
        {
            lock (_models) _models[model].Users.UnionWith(users);
        }

        public void Rollback(Guid model, int toVersion)
        {
            lock (_models) _models[model].Versions.RemoveAll(v => v.Number > toVersion);
        }

        public void Delete(Guid model)
        {
            lock (_models) _models.Remove(model);
        }

        public void FailNext(int calls)
        {
            _failures = calls;
        }

        public Task<BeginReadDataResponseMessage> BeginReadDataAsync(BeginReadDataRequestMessage request)
        {
            lock (_models)
            {
                var model = Find(request.SessionToken);
                var from = request.RequestedVersionFrom;
                var fromEpisode = from.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID;
                if (from.Version.Version > 0 && !model.Versions.Any(v => v.Number == from.Version.Version && (fromEpisode == Guid.Empty || v.Episode == fromEpisode)))
                {
                    throw new FaultException<ModelIncompatibleRollbackFault>(new ModelIncompatibleRollbackFault());
                }
                var to = request.RequestedVersionTo.Version.Version;
                if (!string.IsNullOrEmpty(request.SessionToken.ModelVersionUrn))
                {
                    to = (model.Versions.FirstOrDefault(v => v.Urn == request.SessionToken.ModelVersionUrn)
                          ?? throw new FaultException<ModelMissingFault>(new ModelMissingFault())).Number;
                }

                var map = new ModelDataResourceMap();
                foreach (var version in model.Versions.Where(v => v.Number > from.Version.Version && v.Number <= to))
                {
                    map[new ModelVersion(new VersionNumber(version.Number), new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(version.Episode)), new GUIDValue(Guid.Empty)))] =
                        version.Resources.Select(r => new KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>(r, new ModelDataResourceMetadata())).ToList();
                }
                var token = map.Count == 0 ? ModelDataAccessToken.ModelDataAccessNoUpdateToken : new ModelDataAccessToken(Guid.NewGuid());
                if (map.Count > 0)
                {
                    lock (_openReads) _openReads.Add(token.AccessGuid);
                }
                return Task.FromResult(new BeginReadDataResponseMessage { ModelDataResourceMap = map, DataAccessToken = token });
            }
        }

        public Task EndReadDataAsync(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, Guid operationGuid)
        {
            FailIfAsked();
            lock (_openReads) _openReads.Remove(accessToken.AccessGuid);
            return Task.FromResult(0);
        }

        public Task<Uri> GetDataURIAsync(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, ModelDataResourceInfo resourceInfo) =>
            Task.FromResult(GetDataURIs(sessionToken, accessToken, new[] { resourceInfo }).Single().Value);

        public Task<IDictionary<string, Uri>> GetDataURIsListAsync(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, List<ModelDataResourceInfo> resources) =>
            Task.FromResult<IDictionary<string, Uri>>(GetDataURIs(sessionToken, accessToken, resources));

        /// <summary>
        ///     The resources' URIs, each under the key "revision|number|type", while the access token's read is open.
        /// </summary>
        private Dictionary<string, Uri> GetDataURIs(ServiceModelSessionToken sessionToken, ModelDataAccessToken accessToken, IEnumerable<ModelDataResourceInfo> resources)
        {
            FailIfAsked();
            lock (_openReads)
            {
                if (!_openReads.Contains(accessToken.AccessGuid))
                {
                    throw new FaultException("No read is open under the access token.");
                }
            }
            var model = sessionToken.ModelIdentity.IdentityGUID.GUID;
            return resources.ToDictionary(r => $"{r.Revision}|{r.ResourceId.ResourceNumber}|{r.ResourceId.ResourceType}",
                r => new Uri(ResourcePath(model, r.Revision, r.ResourceFileName)));
        }

        private Model Find(ServiceModelSessionToken sessionToken)
        {
            FailIfAsked();
            if (!_models.TryGetValue(sessionToken.ModelIdentity.IdentityGUID.GUID, out var model))
            {
                throw new FaultException<ModelMissingFault>(new ModelMissingFault());
            }
            if (model.Users.Count > 0 && !model.Users.Contains(sessionToken.OxygenUserId))
            {
                throw new FaultException<UnauthorizedResourceFault>(new UnauthorizedResourceFault());
            }
            return model;
        }

        private void FailIfAsked()
        {
            if (Interlocked.Decrement(ref _failures) >= 0)
            {
                throw new CommunicationException("The model service can't be reached.");
            }
            Interlocked.Exchange(ref _failures, 0);
        }

        private string ResourcePath(Guid model, int version, string fileName) => Path.Combine(_storage, model.ToString(), version.ToString(), fileName);
    }
}
