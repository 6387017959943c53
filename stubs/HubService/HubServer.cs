// Stand-in for the cloud hub service (hubs, projects, members, profiles, user search, upload and document
// store), which can't be reached here: an HTTP server on 127.0.0.1 that holds what a test or example stores
// in it and serves the routes the hub-service client (002) calls, in the JSON envelope of 002's Utilities.
// The registry (login) answers on the port it is given; each hub answers on a port of its own, since the
// client keeps only the scheme, host and port of a hub's address. Every request must carry a valid
// two-legged OAuth 1.0a signature of a consumer it knows, or a three-legged one that adds the access token
// of a stored user: the registry then lists only that user's hubs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.Utilities;
using Autodesk.Dorvanex.Net;
using Newtonsoft.Json.Linq;

namespace HubService
{
    public sealed class HubServer : IDisposable
    {
        /// <summary>A stored file: its name and content.</summary>
        public class StoredFile
        {
            public string Name;
            public byte[] Content;
        }

        /// <summary>A stored document: where it was published and its versions (each a list of files).</summary>
        public class Document
        {
            public string Id, ProjectId, FolderId, Title, Description, MimeType, PermalinkUrl;
            public List<List<StoredFile>> Versions = new List<List<StoredFile>>();
        }

        private class HubState
        {
            public Hub Hub;
            public bool Extension;
            public List<Project> Projects = new List<Project>();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<int, HubState> _hubs = new Dictionary<int, HubState>();
        private readonly Dictionary<string, List<Membership>> _members = new Dictionary<string, List<Membership>>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _tokenSecrets = new Dictionary<string, string>();
        private readonly Dictionary<string, StoredFile> _uploads = new Dictionary<string, StoredFile>();

        public HubServer(int port = 0)
        {
            Address = Listen(port);
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The registry's address.</summary>
        public Uri Address { get; private set; }

        /// <summary>The consumers whose signatures are accepted: key to secret.</summary>
        public Dictionary<string, string> Consumers { get; } = new Dictionary<string, string>();

        public Dictionary<string, User> Users { get; } = new Dictionary<string, User>();

        public Dictionary<string, Document> Documents { get; } = new Dictionary<string, Document>();

        /// <summary>Adds a hub, answering on a port of its own (its site address and first link).</summary>
        public Hub AddHub(string name, HubEdition edition, string ownerId)
        {
            var site = Listen(0);
            var hub = new Hub { Name = name, Edition = edition, OwnerId = ownerId, Role = Role.Admin, SiteName = name, SiteUrl = site,
                Links = new List<Link> { new Link { Href = site.ToString(), Title = "Self" } } };
            lock (_hubs) _hubs[site.Port] = new HubState { Hub = hub };
            return hub;
        }

        public Project AddProject(Hub hub, string id, string name, ProjectType type = ProjectType.Group)
        {
            var project = new Project { Id = id, Name = name, Type = type, Hub = hub };
            lock (_hubs) _hubs[hub.SiteUrl.Port].Projects.Add(project);
            return project;
        }

        /// <summary>Stores a user, and the access token that stands for the user ("@me") with its secret.</summary>
        public void AddUser(User user, string accessToken = null, string tokenSecret = null)
        {
            lock (_hubs)
            {
                Users[user.AccountId] = user;
                if (accessToken != null)
                {
                    _tokens[accessToken] = user.AccountId;
                    _tokenSecrets[accessToken] = tokenSecret;
                }
            }
        }

        public void AddMember(Project project, string accountId, MembershipType type = MembershipType.Member)
        {
            lock (_hubs)
            {
                if (!_members.ContainsKey(project.Id)) _members[project.Id] = new List<Membership>();
                _members[project.Id].Add(new Membership { AccountId = accountId, MembershipType = type });
            }
        }

        private Uri Listen(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var address = new Uri("http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add(address.ToString());
            return address;
        }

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
                var _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            JToken reply;
            string account;
            try
            {
                lock (_hubs) reply = Authorized(context.Request, out account) ? Route(context.Request, account) : Error(ErrorId.OAUTH_FAILED, "The request's signature is not valid.");
            }
            catch (Exception e)
            {
                reply = Error(ErrorId.MESSAGE_SERVER_ERROR, e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(reply == null ? string.Empty : reply.ToString());
            context.Response.StatusCode = reply == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Checks the HMAC-SHA1 signature of the Authorization header with the consumer's secret and, when it
        /// carries an access token, the token's secret; the account is then the token's user.
        /// </summary>
        private bool Authorized(HttpListenerRequest request, out string account)
        {
            account = null;
            var header = request.Headers["Authorization"] ?? string.Empty;
            if (!header.StartsWith("OAuth ")) return false;
            var oauth = header.Substring(6).Split(',').Select(x => x.Split(new[] { '=' }, 2)).Where(x => x.Length == 2)
                .ToDictionary(x => x[0].Trim(), x => Uri.UnescapeDataString(x[1].Trim('"')));
            string key, secret, signature, nonce, timestamp, normalizedUri, normalizedParameters;
            if (!oauth.TryGetValue("oauth_consumer_key", out key) || !Consumers.TryGetValue(key, out secret)
                || !oauth.TryGetValue("oauth_signature", out signature) || !oauth.TryGetValue("oauth_nonce", out nonce)
                || !oauth.TryGetValue("oauth_timestamp", out timestamp)) return false;
            string token;
            if (oauth.TryGetValue("oauth_token", out token) && !_tokens.TryGetValue(token, out account)) return false;
            var context = new OAuth10aContext { ConsumerKey = key, ConsumerSecret = secret, Method = new HttpMethod(request.HttpMethod),
                RequestUri = request.Url, Nonce = nonce, TimeStamp = timestamp, Token = token, TokenSecret = token == null ? null : _tokenSecrets[token] };
            return new OAuth10aSignature().GenerateSignature(context, out normalizedUri, out normalizedParameters) == signature;
        }

        /// <param name="account">the user the request is signed for; null when signed for the consumer alone</param>
        private JToken Route(HttpListenerRequest request, string account)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            var query = request.QueryString;
            HubState hub;
            _hubs.TryGetValue(request.Url.Port, out hub);
            Match match;
            switch (request.HttpMethod + " " + path)
            {
                case "GET login/api/hubs":
                    return Objects(_hubs.Values.Where(x => account == null || x.Hub.OwnerId == account
                        || x.Projects.Any(p => Members(p.Id).Any(m => m.AccountId == account))).Select(x => x.Hub));
                case "GET login/api/sites":
                    return hub == null ? NoHub() : Objects(hub.Extension ? new[] { hub.Hub } : new Hub[0]);
                case "POST login/api/sites":
                    if (hub == null) return NoHub();
                    var edition = JObject.Parse(ReadBody(request))["edition"]?.ToString();
                    if (hub.Hub.Edition == HubEdition.Personal || !string.Equals(edition, HubEdition.Business.ToString(), StringComparison.OrdinalIgnoreCase))
                        return Error(ErrorId.ERROR_INVALID_EDITION, "The extension can't be enabled on this hub's edition.", hub.Hub.Edition.ToString());
                    hub.Extension = true;
                    return Body(hub.Hub);
                case "GET communities/api/projects":
                    return hub == null ? NoHub() : Page(request, hub.Projects, items => Objects(items));
                case "GET communities/api/user/community":
                    var project = hub?.Projects.FirstOrDefault(x => x.Id == query["community"]);
                    return project == null ? NoProject(query["community"]) : Body(project);
                case "GET portal/api/profile":
                    User user;
                    return Body(Users.TryGetValue(query["accountId"] ?? string.Empty, out user) ? user : new User { AccountId = query["accountId"] });
                case "GET search/services/search":
                    if (hub == null) return NoHub();
                    var text = query["q"] ?? string.Empty;
                    var found = hub.Projects.SelectMany(x => Members(x.Id)).Select(x => x.AccountId).Distinct()
                        .Where(Users.ContainsKey).Select(x => Users[x])
                        .Where(x => x.BasicInfo != null && (Contains(x.BasicInfo.DisplayName, text) || Contains(x.BasicInfo.Email, text)))
                        .Select(x => new { owner = x }).ToList();
                    return Page(request, found, items => Objects(items));
                case "POST upload/api/tokens":
                    var tokens = Enumerable.Range(0, int.Parse(query["count"])).Select(x => Guid.NewGuid().ToString("N")).ToList();
                    tokens.ForEach(x => _uploads[x] = null);
                    return Objects(tokens.Select(x => new JObject { ["$"] = x }));
                case "PUT docstore/services/document":
                case "PUT docstore/services/upload":
                    return StoreDocument(request, JObject.Parse(ReadBody(request)), path.EndsWith("upload"));
            }

            if (request.HttpMethod == "GET" && (match = Regex.Match(path, "^login/api/accounts/([^/]+)/sites$")).Success)
            {
                var owner = match.Groups[1].Value;
                if (owner == "@me") _tokens.TryGetValue(request.Headers["x-user-access-token"] ?? string.Empty, out owner);
                return Objects(_hubs.Values.Select(x => x.Hub).Where(x => x.OwnerId == owner));
            }
            if (request.HttpMethod == "GET" && (match = Regex.Match(path, "^communities/api/projects/([^/]+)/members$")).Success)
            {
                var project = hub?.Projects.FirstOrDefault(x => x.Id == match.Groups[1].Value);
                if (project == null) return NoProject(match.Groups[1].Value);
                var memberships = Members(project.Id);
                return Page(request, memberships, items => Body(new Members
                {
                    Memberships = items,
                    Profiles = items.Where(x => Users.ContainsKey(x.AccountId)).Select(x => Users[x.AccountId]).ToList(),
                }));
            }
            if (request.HttpMethod == "POST" && (match = Regex.Match(path, "^upload/token/([^/]+)$")).Success)
            {
                var token = match.Groups[1].Value;
                if (!_uploads.ContainsKey(token) || _uploads[token] != null) return Error(ErrorId.EXCEPTION_UPLOAD_FAILED, "Unknown or used upload token.", token);
                var content = new StreamContent(request.InputStream);
                content.Headers.TryAddWithoutValidation("Content-Type", request.ContentType);
                var part = content.ReadAsMultipartAsync().Result.Contents.Single();
                _uploads[token] = new StoredFile { Name = part.Headers.ContentDisposition.FileName.Trim('"'), Content = part.ReadAsByteArrayAsync().Result };
                return Body(new JObject { ["token"] = token, ["fileName"] = _uploads[token].Name });
            }
            if (request.HttpMethod == "PUT" && (match = Regex.Match(path, "^docstore/services/upload/([^/]+)$")).Success)
            {
                Document document;
                if (!Documents.TryGetValue(match.Groups[1].Value, out document)) return Error(ErrorId.ERROR_NO_SUCH_ENTITY, "No such document.", match.Groups[1].Value);
                return StoreVersion(document, JObject.Parse(ReadBody(request)), false);
            }
            return null;
        }

        /// <summary>Stores a new document in the project (and folder) it is published to.</summary>
        private JToken StoreDocument(HttpListenerRequest request, JObject payload, bool asList)
        {
            var projectId = (string)payload["publishedTo"]?["id"];
            var project = _hubs.Values.SelectMany(x => x.Projects).FirstOrDefault(x => x.Id == projectId);
            if (project == null) return Error(ErrorId.EXCEPTION_CANNOTACCESS_GROUP, "The project can't be accessed.", projectId);
            var id = Guid.NewGuid().ToString("N");
            var document = new Document
            {
                Id = id, ProjectId = projectId, FolderId = (string)payload["parent"]?["fd"],
                MimeType = (string)payload["mimeType"] ?? "application/octet-stream",
                PermalinkUrl = new Uri(new Uri(request.Url.GetLeftPart(UriPartial.Authority)), "docstore/services/upload/" + id).ToString(),
            };
            var reply = StoreVersion(document, payload, asList);
            if (document.Versions.Count > 0) Documents[id] = document;
            return reply;
        }

        /// <summary>
        /// Adds the uploaded files of the payload's tokens as the document's next version, unless they are the
        /// same as the latest one. The file of the "Parent" token (or the only one) names the version.
        /// </summary>
        private JToken StoreVersion(Document document, JObject payload, bool asList)
        {
            var tokens = payload["tokens"].ToList();
            if (tokens.Count == 0 || tokens.Any(x => !_uploads.ContainsKey((string)x["token"]) || _uploads[(string)x["token"]] == null))
                return Error(ErrorId.EXCEPTION_UPLOAD_FAILED, "A token has no uploaded file.");
            var files = tokens.Select(x => new StoredFile { Name = (string)x["filePath"], Content = _uploads[(string)x["token"]].Content }).ToList();
            var latest = document.Versions.LastOrDefault();
            if (latest != null && latest.Count == files.Count && latest.Zip(files, (a, b) => Path.GetFileName(a.Name) == Path.GetFileName(b.Name) && a.Content.SequenceEqual(b.Content)).All(x => x))
                return Error(ErrorId.EXCEPTION_SAME_DOCUMENT, "The files are the same as the latest version's.", document.Id);
            var main = tokens.Count == 1 ? tokens[0] : tokens.First(x => (string)x["relationShipType"] == "Parent");
            document.Versions.Add(files);
            document.Title = (string)payload["title"]?["content"] ?? document.Title;
            document.Description = (string)payload["description"]?["content"] ?? document.Description;
            var info = new JObject
            {
                ["id"] = document.Id, ["permalinkUrl"] = document.PermalinkUrl, ["mimeType"] = document.MimeType,
                ["latestFileName"] = _uploads[(string)main["token"]].Name, ["latestVersionNo"] = document.Versions.Count,
                ["title"] = new JObject { ["type"] = "html", ["content"] = document.Title },
                ["description"] = new JObject { ["type"] = "html", ["content"] = document.Description },
            };
            return asList ? Objects(new[] { info }) : Body(info);
        }

        private List<Membership> Members(string projectId)
        {
            List<Membership> members;
            return _members.TryGetValue(projectId, out members) ? members : new List<Membership>();
        }

        /// <summary>
        /// One page of the items, from the query's startIndex and count, with an absolute "Next Page" link
        /// while items remain.
        /// </summary>
        private static JToken Page<T>(HttpListenerRequest request, List<T> all, Func<List<T>, JToken> reply)
        {
            var start = int.Parse(request.QueryString["startIndex"] ?? "0");
            var count = int.Parse(request.QueryString["count"] ?? "0");
            var result = reply(all.Skip(start).Take(Math.Max(count, 0)).ToList());
            if (count > 0 && start + count < all.Count)
            {
                var next = new UriBuilder(request.Url) { Query = Regex.Replace(request.Url.Query.TrimStart('?'), @"(^|&)startIndex=\d+", "${1}startIndex=" + (start + count)) };
                new SuccessToBodyJsonPath().Select(result)["links"] = new LinksJsonPath().Wrap(JArray.FromObject(new[] { new Link { Href = next.Uri.ToString(), Title = "Next Page" } }));
            }
            return result;
        }

        private static JToken Body(object value)
        {
            return new SuccessToBodyJsonPath().Wrap(JToken.FromObject(value));
        }

        private static JToken Objects<T>(IEnumerable<T> items)
        {
            return new SuccessToBodyJsonPath().Wrap(new JObject { [JsonPathBase.Objects] = JArray.FromObject(items) });
        }

        private static JToken Error(ErrorId id, string message, params string[] parameters)
        {
            return new ErrorJsonPath().Wrap(new JObject { ["id"] = id.ToString(), ["message"] = message, ["messageKey"] = id.ToString().ToLowerInvariant(), ["parameters"] = new JArray(parameters) });
        }

        private static JToken NoHub()
        {
            return Error(ErrorId.MESSAGE_NO_SUCH_OBJECT, "No hub answers on this address.");
        }

        private static JToken NoProject(string id)
        {
            return Error(ErrorId.MESSAGE_NO_SUCH_OBJECT, "No such project.", id);
        }

        private static bool Contains(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
