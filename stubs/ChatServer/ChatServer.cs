// Stand-in for the chat panel's chat server, which can't be had: an HTTP server on 127.0.0.1 holding its state in
// memory and serving exactly the routes the client (018's RestfulAPI) calls, in its JSON (the 010 contracts). It
// registers the users that sign in (and the cloud users it is asked to map), issues their credentials and checks
// each call's signature, keeps contact books and categories, messages (a message notifies its recipients),
// notifications, activities and activity filters, the storage configuration and the temporary storage
// credentials it issued. A test or example stores the client version, the storage settings, activities and
// activity filters in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartMonkey.Common;

namespace ChatServer
{
    public sealed class ChatServer : IDisposable
    {
        private class StoredMessage
        {
            public string Id;
            public ChatType ChatType;
            public string FromId;
            public string ToId;
            public string ProjectName;
            public List<string> UserIds;
            public string Text;
            public bool ContainsFile;
            public FileData File;
            public DateTime SendTime;
        }

        private class ContactBook
        {
            public List<string> Contacts = new List<string>();
            public List<CategoryDTO> Categories = new List<CategoryDTO>();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, UserDTO> _users = new Dictionary<string, UserDTO>();
        private readonly Dictionary<string, Membership_Authenticate_Response> _credentials = new Dictionary<string, Membership_Authenticate_Response>();
        private readonly Dictionary<string, ContactBook> _books = new Dictionary<string, ContactBook>();
        private readonly List<StoredMessage> _messages = new List<StoredMessage>();
        private readonly Dictionary<string, List<NotificationData>> _notifications = new Dictionary<string, List<NotificationData>>();
        private readonly List<(UserActivityDTO Activity, string[] TagIds)> _activities = new List<(UserActivityDTO, string[])>();
        private readonly Dictionary<string, List<ActivityFilterResponseDTO>> _filters = new Dictionary<string, List<ActivityFilterResponseDTO>>();
        private readonly Dictionary<string, TemporaryCredentialsDTO> _issuedStorageCredentials = new Dictionary<string, TemporaryCredentialsDTO>();
        private StorageConfigurationDTO _storage;

        /// <summary>Listens on http://127.0.0.1:{port}/.</summary>
        public ChatServer(int port)
        {
            Address = new Uri(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Prefixes.Add(Address.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        public Uri Address { get; }

        /// <summary>What GET /version answers (404 while unset).</summary>
        public ClientVersionControlDTO ClientVersion { get; set; }

        /// <summary>What GET /notprops answers, the push service's settings (404 while unset).</summary>
        public NotPropsDTO NotProps { get; set; }

        /// <summary>The heartbeats received, by user id.</summary>
        public Dictionary<string, int> Heartbeats { get; } = new Dictionary<string, int>();

        public void SetStorageConfiguration(string providerName, Dictionary<string, string> attributes)
        {
            _storage = new StorageConfigurationDTO(attributes, providerName);
        }

        /// <summary>Whether the access key is one of the temporary storage credentials this server issued, and not expired.</summary>
        public bool IsIssuedStorageKey(string accessKeyId)
        {
            lock (_lock)
            {
                TemporaryCredentialsDTO credentials;
                return accessKeyId != null && _issuedStorageCredentials.TryGetValue(accessKeyId, out credentials) && credentials.Expiration > DateTime.UtcNow;
            }
        }

        /// <summary>While false, the sign-in (POST /users) answers 503, as a server down for it.</summary>
        public bool SignInAvailable { get; set; } = true;

        public List<UserDTO> Users
        {
            get { lock (_lock) return _users.Values.ToList(); }
        }

        public UserDTO GetUser(string userId)
        {
            lock (_lock)
            {
                UserDTO user;
                return _users.TryGetValue(userId, out user) ? user : null;
            }
        }

        /// <summary>Stores an activity, with the tags it carries.</summary>
        public void AddActivity(UserActivityDTO activity, params string[] tagIds)
        {
            lock (_lock)
            {
                _activities.Add((activity, tagIds));
            }
        }

        public void AddActivityFilter(string userId, ActivityFilterResponseDTO filter)
        {
            lock (_lock)
            {
                Get(_filters, userId).Add(filter);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static TValue Get<TValue>(Dictionary<string, TValue> table, string key) where TValue : new()
        {
            TValue value;
            if (!table.TryGetValue(key, out value))
            {
                table[key] = value = new TValue();
            }
            return value;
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
                int status;
                object answer;
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (_lock)
                    {
                        (status, answer) = Answer(context.Request, body);
                    }
                }
                catch (Exception e)
                {
                    (status, answer) = (400, e.Message);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, object) Answer(HttpListenerRequest request, string body)
        {
            string method = request.HttpMethod;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            // The ids are the segments after "users" (but byids and map), "categories" and "contacts".
            string route = method + " " + string.Join("/", path.Select((p, i) => i > 0 && (path[i - 1] == "users" && p != "byids" && p != "map"
                || path[i - 1] == "categories" || path[i - 1] == "contacts") ? "{}" : p));

            switch (route)
            {
                case "GET health":
                    return (200, "OK");
                case "GET version":
                    return ClientVersion == null ? (404, (object)"no version") : (200, ClientVersion);
                case "POST users":
                    return SignInAvailable ? (200, Register(JsonConvert.DeserializeObject<UpdateSmartMonkeyUserParams>(body).user, true)) : (503, (object)"sign-in unavailable");
            }

            string me = Authenticate(request);
            if (me == null)
            {
                return (401, "unauthorized");
            }
            ContactBook book = Get(_books, me);
            CategoryDTO category = path.Length > 2 && path[1] == "categories" ? book.Categories.FirstOrDefault(c => c.CategoryId == path[2]) : null;

            switch (route)
            {
                case "GET users/{}":
                    return _users.ContainsKey(path[1]) ? (200, _users[path[1]]) : (404, (object)"no user");
                case "POST users/byids":
                    return (200, JsonConvert.DeserializeObject<List<string>>(body).Where(_users.ContainsKey).Select(id => _users[id]).ToList());
                case "POST users/map":
                    return (200, JsonConvert.DeserializeObject<List<UserDTO>>(body).Select(u => _users[Register(u, false).UserId.ToString()]).ToList());
                case "GET notprops":
                    return NotProps == null ? (404, (object)"no push settings") : (200, NotProps);
                case "GET users/{}/activityfilters":
                    return (200, Get(_filters, path[1]));
                case "PUT me/status":
                    _users[me].Status = JsonConvert.DeserializeObject<UserOnlineStatus>(body);
                    return (200, "OK");
                case "PUT me/activemodel":
                    var model = JObject.Parse(body);
                    _users[me].ModelId = (string)model["ModelId"];
                    _users[me].ModelName = (string)model["ModelName"];
                    return (200, "OK");
                case "POST me/heartbeat":
                    Heartbeats[me] = Heartbeats.TryGetValue(me, out int beats) ? beats + 1 : 1;
                    return (200, "OK");
                case "GET me/contactbook":
                    return (200, new ContactBookDTO
                    {
                        UserId = me,
                        Categories = book.Categories.Select(c => new CategoryDTO(me, c.CategoryName, c.CategoryId, c.ContactIds.ToList())).ToList(),
                        Contacts = book.Contacts.Select(id => new ContactDTO(_users[id])).ToList()
                    });
                case "POST me/categories":
                    var added = new CategoryDTO(me, JsonConvert.DeserializeObject<string>(body), Guid.NewGuid().ToString(), new List<string>());
                    book.Categories.Add(added);
                    return (200, added);
                case "PUT me/categories/{}":
                    if (category == null) return (404, "no category");
                    category.CategoryName = JsonConvert.DeserializeObject<string>(body);
                    return (200, "OK");
                case "DELETE me/categories/{}":
                    return book.Categories.Remove(category) ? (200, "OK") : (404, "no category");
                case "POST me/categories/{}/move":
                    var move = JObject.Parse(body);
                    var target = book.Categories.FirstOrDefault(c => c.CategoryId == (string)move["TargetCategoryId"]);
                    if (category == null || target == null) return (404, "no category");
                    int place = book.Categories.IndexOf(target);
                    book.Categories.Remove(category);
                    book.Categories.Insert((bool)move["TakeTargetPlace"] ? place : book.Categories.IndexOf(target) + 1, category);
                    return (200, "OK");
                case "PUT me/categories/{}/contacts/{}":
                    if (category == null || !_users.ContainsKey(path[4])) return (404, "no category or user");
                    if (!book.Contacts.Contains(path[4])) book.Contacts.Add(path[4]);
                    if (!category.ContactIds.Contains(path[4])) category.ContactIds.Add(path[4]);
                    return (200, "OK");
                case "DELETE me/categories/{}/contacts/{}":
                    return category != null && category.ContactIds.Remove(path[4]) ? (200, "OK") : (404, "not in the category");
                case "DELETE me/contacts/{}":
                    book.Categories.ForEach(c => c.ContactIds.Remove(path[2]));
                    return book.Contacts.Remove(path[2]) ? (200, "OK") : (404, "no contact");
                case "GET me/notifications":
                    return (200, Get(_notifications, me));
                case "POST me/notifications/dismiss":
                    var ids = JObject.Parse(body)["NotificationIds"].ToObject<List<string>>();
                    Get(_notifications, me).RemoveAll(n => ids.Contains(n.NotificationId));
                    return (200, "OK");
                case "POST me/messages":
                    return (200, Send(me, JsonConvert.DeserializeObject<Message_Send_Request>(body)));
                case "POST me/messages/query":
                    return (200, Query(me, JsonConvert.DeserializeObject<Messages_Get_Request>(body)));
                case "GET me/recentchats":
                    return (200, RecentChats(me, int.Parse(request.QueryString["count"])));
                case "POST me/activities/collaboration":
                    return (200, AddCollaborationActivity(me, JObject.Parse(body)));
                case "POST activities/query":
                    return (200, QueryActivities(JsonConvert.DeserializeObject<Activities_Get_Request>(body)));
                case "GET storage/configuration":
                    return _storage == null ? (404, (object)"no storage") : (200, _storage);
                case "POST storage/credentials":
                    var issued = new TemporaryCredentialsDTO(Guid.NewGuid().ToString("N"), "ASIA" + Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(),
                                                             Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"), DateTime.UtcNow.AddHours(1));
                    _issuedStorageCredentials[issued.AccessKeyId] = issued;
                    return (200, issued);
            }
            return (404, "no route " + route);
        }

        /// <summary>The user of the call's signature ("SmartMonkey {token}:{HMAC-SHA256 of method and path under the secret}").</summary>
        private string Authenticate(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("SmartMonkey "))
            {
                return null;
            }
            string[] parts = header.Substring("SmartMonkey ".Length).Split(':');
            Membership_Authenticate_Response credential;
            if (parts.Length != 2 || !_credentials.TryGetValue(parts[0], out credential))
            {
                return null;
            }
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(credential.TokenSecret)))
            {
                string expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(request.HttpMethod + "\n" + request.Url.PathAndQuery)));
                return expected == parts[1] ? credential.UserId.ToString() : null;
            }
        }

        /// <summary>Stores the user under its Autodesk id (updating the one stored), with a new credential when it signs in.</summary>
        private Membership_Authenticate_Response Register(UserDTO user, bool signIn)
        {
            UserDTO stored = _users.Values.FirstOrDefault(u => u.AutodeskID == user.AutodeskID);
            user.Id = stored == null ? Guid.NewGuid() : stored.Id;
            if (stored == null || signIn)
            {
                user.Status = signIn ? UserOnlineStatus.Available : UserOnlineStatus.Offline;
                _users[user.Id.ToString()] = user;
            }
            if (!signIn)
            {
                return new Membership_Authenticate_Response { UserId = user.Id };
            }
            var credential = new Membership_Authenticate_Response
            {
                UserId = user.Id, UserName = user.DisplayName, OxygenId = user.AutodeskID,
                Token = Guid.NewGuid().ToString("N"), TokenSecret = Guid.NewGuid().ToString("N")
            };
            _credentials[credential.Token] = credential;
            return credential;
        }

        /// <summary>Stores the message and notifies its recipients: the other user, or the project's other members.</summary>
        private Message_Send_Response Send(string me, Message_Send_Request request)
        {
            var message = new StoredMessage
            {
                Id = Guid.NewGuid().ToString(), ChatType = request.ChatType, FromId = me, ToId = request.ToId, ProjectName = request.ProjectName,
                UserIds = (request.UserIds ?? Enumerable.Empty<string>()).ToList(), Text = request.Message, ContainsFile = request.ContainsFile,
                File = request.FileData, SendTime = DateTime.UtcNow
            };
            _messages.Add(message);
            bool project = request.ChatType == ChatType.Project;
            foreach (string recipient in project ? message.UserIds.Where(id => id != me) : new[] { request.ToId })
            {
                Get(_notifications, recipient).Add(new NotificationData
                {
                    Type = project ? NotificationType.ProjectMessage : NotificationType.DirectMessage,
                    NotificationId = Guid.NewGuid().ToString(), MessageId = message.Id, CreatedOn = message.SendTime,
                    FromId = project ? request.ToId : me, FromName = project ? request.ProjectName : _users[me].DisplayName,
                    FromAutodeskId = _users[me].AutodeskID, AvatarPath = _users[me].AvatarPath,
                    GroupId = project ? request.ToId : string.Empty, GroupName = project ? request.ProjectName : string.Empty,
                    ProjectId = project ? request.ToId : string.Empty, ProjectName = project ? request.ProjectName : string.Empty
                });
            }
            return new Message_Send_Response { MessageId = message.Id, SendTime = message.SendTime };
        }

        private IEnumerable<StoredMessage> ChatOf(string me, ChatType chatType, string chatWithId)
        {
            return _messages.Where(m => m.ChatType == chatType && (chatType == ChatType.Project
                ? m.ToId == chatWithId
                : (m.FromId == me && m.ToId == chatWithId) || (m.FromId == chatWithId && m.ToId == me)));
        }

        private Messages_Get_Response Query(string me, Messages_Get_Request request)
        {
            var messages = ChatOf(me, request.ChatType, request.ChatWithId)
                .Where(m => (request.After == null || m.SendTime > request.After) && (request.Before == null || m.SendTime < request.Before))
                .OrderByDescending(m => m.SendTime).Take(request.Count > 0 ? request.Count : int.MaxValue).Reverse()
                .Select(m => new Message_Get_Response
                {
                    Id = m.Id, Message = m.Text, ChatType = m.ChatType, SendTime = m.SendTime, ContainsFile = m.ContainsFile,
                    FromUser = new Sender { Id = m.FromId, UserName = _users[m.FromId].DisplayName, AvatarPath = _users[m.FromId].AvatarPath },
                    Files = m.File == null ? new List<FileData>() : new List<FileData> { m.File }
                }).ToList();
            return new Messages_Get_Response { Count = messages.Count, After = request.After, Messages = new System.Collections.ObjectModel.Collection<Message_Get_Response>(messages) };
        }

        /// <summary>The user's chats (with a user, or a project the user took part in), the latest first.</summary>
        private List<RecentChatRecordDTO> RecentChats(string me, int count)
        {
            return _messages
                .Where(m => m.FromId == me || m.ToId == me || m.UserIds.Contains(me))
                .GroupBy(m => m.ChatType == ChatType.Project ? m.ToId : (m.FromId == me ? m.ToId : m.FromId))
                .Select(g => new RecentChatRecordDTO
                {
                    Id = g.Key, Type = g.First().ChatType, LastTime = g.Max(m => m.SendTime),
                    Name = g.First().ChatType == ChatType.Project ? g.First().ProjectName : _users[g.Key].DisplayName
                })
                .OrderByDescending(r => r.LastTime).Take(count).ToList();
        }

        /// <summary>The activities of the participants (as subject or object), of the tags and of the model asked for, the latest first, one page.</summary>
        private Activities_Get_Response QueryActivities(Activities_Get_Request request)
        {
            var found = _activities
                .Where(a => request.ParticipantIds == null || request.ParticipantIds.Count == 0 || request.ParticipantIds.Contains(a.Activity.Subject?.Id) || request.ParticipantIds.Contains(a.Activity.Object?.Id))
                .Where(a => request.TagIds == null || request.TagIds.Count == 0 || a.TagIds.Intersect(request.TagIds).Any())
                .Where(a => request.ActiveModelId == null || a.Activity.Object?.Id == request.ActiveModelId)
                .Select(a => a.Activity).OrderByDescending(a => a.ModifiedOn).ToList();
            return new Activities_Get_Response
            {
                TotalCount = found.Count,
                Activities = found.Skip(request.StartIndex).Take(request.Count > 0 ? request.Count : int.MaxValue).ToList()
            };
        }

        /// <summary>A synchronisation of the user's model with its central one, as a State activity of the user on the model.</summary>
        private UserActivityDTO AddCollaborationActivity(string me, JObject collaboration)
        {
            var activity = new UserActivityDTO
            {
                Id = Guid.NewGuid().ToString(), CreatedOn = DateTime.UtcNow, ModifiedOn = DateTime.UtcNow, Verb = ActivityVerb.State,
                Subject = new ActivityObjectDTO { Id = me, Type = ActivityObjectType.User, DisplayName = _users[me].DisplayName },
                Object = new ActivityObjectDTO { Id = (string)collaboration["ModelId"], Type = ActivityObjectType.Model, DisplayName = (string)collaboration["ModelName"] },
                Complement = new ActivityComplement { State = ActivityComplementState.Completed },
                Attachments = string.IsNullOrEmpty((string)collaboration["Comment"]) ? new List<ActivityAttachmentDTO>()
                    : new List<ActivityAttachmentDTO> { new ActivityAttachmentDTO { Type = ActivityObjectType.Model, Message = (string)collaboration["Comment"] } }
            };
            _activities.Add((activity, new string[0]));
            return activity;
        }
    }
}
