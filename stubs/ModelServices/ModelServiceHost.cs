// Stand-in for the cloud model management service and model versioning service, which can't be
// reached here: one HTTP server on 127.0.0.1 holding its state in memory. It serves the routes the
// 012 and 014 clients call, answers from the projects, models, users and versions a caller stored,
// and changes them as the calls ask.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Newtonsoft.Json;

namespace ModelServices
{
    public sealed class ModelServiceHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<Guid, List<ModelVersionPublishResult>> _published = new Dictionary<Guid, List<ModelVersionPublishResult>>();

        /// <summary>
        /// Listens on 127.0.0.1 at the given port, or at a free one when it is 0. Both services are
        /// served under any root path: routes are read from their "projects" or "users" segment on.
        /// </summary>
        public ModelServiceHost(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Port = port;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public int Port { get; }

        public List<Project> Projects { get; } = new List<Project>();

        /// <summary>The models of each project, by project id.</summary>
        public Dictionary<Guid, List<Model>> Models { get; } = new Dictionary<Guid, List<Model>>();

        /// <summary>The users by id, as the x-ads-ctx-user header names them.</summary>
        public Dictionary<string, User> Users { get; } = new Dictionary<string, User>();

        /// <summary>The version history of each model, by model id.</summary>
        public Dictionary<Guid, List<ModelHistoryItem>> Versions { get; } = new Dictionary<Guid, List<ModelHistoryItem>>();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var request = context.Request;
                var body = new StreamReader(request.InputStream).ReadToEnd();
                var path = request.Url.AbsolutePath.Split('/').Select(Uri.UnescapeDataString).ToList();
                var start = path.FindIndex(x => x == "projects" || x == "users");
                var (status, result) = start < 0 ? (HttpStatusCode.NotFound, null)
                    : Answer(request.HttpMethod, path.Skip(start).ToArray(), request.QueryString, request.Headers, body);

                var bytes = Encoding.UTF8.GetBytes(result == null ? string.Empty : JsonConvert.SerializeObject(result));
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (HttpStatusCode, object) Answer(string method, string[] route, NameValueCollection query, NameValueCollection headers, string body)
        {
            var notFound = (HttpStatusCode.NotFound, (object)null);
            if (route[0] == "users")
            {
                return route.Length == 2 && route[1] == "@me" && Users.TryGetValue(headers["x-ads-ctx-user"] ?? string.Empty, out var user)
                    ? (HttpStatusCode.OK, user) : notFound;
            }

            if (route.Length == 1 && method == "GET")
            {
                var versions = query["filter[version]"]?.Split(',');
                return (HttpStatusCode.OK, Projects.Where(p => versions == null || versions.Contains(p.Version.ToString())).ToList());
            }

            if (route.Length <= 2 && method == "POST")
            {
                var added = JsonConvert.DeserializeObject<Project>(body);
                added.Id = added.Id == Guid.Empty ? Guid.NewGuid() : added.Id;
                if (Projects.Any(p => p.Id == added.Id))
                {
                    return (HttpStatusCode.Conflict, null);
                }

                Projects.Add(added);
                Models[added.Id] = new List<Model>();
                return (HttpStatusCode.Created, added);
            }

            var project = route.Length > 1 && Guid.TryParse(route[1], out var projectId) ? Projects.FirstOrDefault(p => p.Id == projectId) : null;
            if (project == null)
            {
                return notFound;
            }

            if (route.Length == 2)
            {
                if (method == "PUT")
                {
                    var changed = JsonConvert.DeserializeObject<Project>(body);
                    project.Name = changed.Name;
                    project.Version = changed.Version;
                    project.ExternalServices = changed.ExternalServices;
                }

                return (HttpStatusCode.OK, project);
            }

            var models = Models.TryGetValue(project.Id, out var stored) ? stored : new List<Model>();
            if (route.Length == 3)
            {
                var withDeleted = query["deletedModels"] == "true";
                return (HttpStatusCode.OK, models.Where(m => withDeleted || m.DeletedTime == null).ToList());
            }

            if (route.Length == 5 && route[3] == "all" && route[4] == "public")
            {
                return (HttpStatusCode.OK, models.Where(m => _published.ContainsKey(m.Id)).ToDictionary(m => m.Id, m => _published[m.Id].Last()));
            }

            var model = Guid.TryParse(route[3], out var modelId) ? models.FirstOrDefault(m => m.Id == modelId) : null;
            if (model == null)
            {
                return notFound;
            }

            if (route.Length == 4)
            {
                return ChangeModel(method, model, body);
            }

            return Versions.TryGetValue(modelId, out var history) && history.Count > 0 ? AnswerVersions(method, route, query, model, history) : notFound;
        }

        /// <summary>
        /// A PUT sets the name and the borrowers it carries; one carrying a deletion time recovers
        /// the deleted model. A DELETE marks the model deleted.
        /// </summary>
        private (HttpStatusCode, object) ChangeModel(string method, Model model, string body)
        {
            if (method == "PUT")
            {
                var changed = JsonConvert.DeserializeObject<Model>(body);
                model.Name = string.IsNullOrEmpty(changed.Name) ? model.Name : changed.Name;
                model.Users = changed.Users ?? model.Users;
                if (changed.DeletedTime != null)
                {
                    model.DeletedTime = null;
                    model.DeletedBy = null;
                }
            }
            else if (method == "DELETE")
            {
                model.DeletedTime = DateTime.UtcNow;
                return (HttpStatusCode.NoContent, null);
            }

            return (HttpStatusCode.OK, model);
        }

        private (HttpStatusCode, object) AnswerVersions(string method, string[] route, NameValueCollection query, Model model, List<ModelHistoryItem> history)
        {
            var notFound = (HttpStatusCode.NotFound, (object)null);
            if (route.Length == 5 && route[4] == "history")
            {
                var order = (ModelHistoryOrder)Enum.Parse(typeof(ModelHistoryOrder), query["orderBy"] ?? nameof(ModelHistoryOrder.VersionDescending));
                var offset = query["offset"] == null ? -1 : int.Parse(query["offset"]);
                var limit = query["limit"] == null ? -1 : int.Parse(query["limit"]);
                var sorted = order == ModelHistoryOrder.VersionAscending ? history.OrderBy(v => v.Version)
                    : order == ModelHistoryOrder.VersionDescending ? history.OrderByDescending(v => v.Version)
                    : order == ModelHistoryOrder.UserAscending ? history.OrderBy(v => v.User).ThenBy(v => v.Version)
                    : history.OrderByDescending(v => v.User).ThenByDescending(v => v.Version);
                var page = sorted.Skip(Math.Max(offset, 0));
                return (HttpStatusCode.OK, new ModelHistoryQueryResult
                {
                    FirstModelVersion = history.Min(v => v.Version),
                    LatestModelVersion = history.Max(v => v.Version),
                    Criteria = new ModelHistoryQueryCriteria(order, offset, limit),
                    Result = (limit < 0 ? page : page.Take(limit)).ToList()
                });
            }

            if (route.Length != 6 && route.Length != 7 || route[4] != "versions")
            {
                return notFound;
            }

            // Restoring drops the versions from {n} to the latest, so the one before {n} is the
            // latest again; {n} and a version before it must exist.
            if (route.Length == 6 && method == "DELETE" && route[5].EndsWith("-latest") && int.TryParse(route[5].Substring(0, route[5].Length - 7), out var from))
            {
                if (history.All(v => v.Version != from) || history.All(v => v.Version >= from))
                {
                    return notFound;
                }

                history.RemoveAll(v => v.Version >= from);
                return (HttpStatusCode.OK, null);
            }

            if (route.Length == 7 && route[6] == "public" && method == "PUT" && route[5] == "latest")
            {
                var published = new ModelVersionPublishResult { ModelGuid = model.Id, Version = history.Max(v => v.Version), Time = DateTime.UtcNow };
                if (!_published.ContainsKey(model.Id))
                {
                    _published[model.Id] = new List<ModelVersionPublishResult>();
                }

                _published[model.Id].Add(published);
                return (HttpStatusCode.OK, published);
            }

            var result = route.Length == 7 && route[6] == "public" && int.TryParse(route[5], out var version) && _published.TryGetValue(model.Id, out var list)
                ? list.LastOrDefault(p => p.Version == version) : null;
            return result == null ? notFound : (HttpStatusCode.OK, result);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
