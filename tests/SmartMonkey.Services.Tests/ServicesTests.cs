/*
 * Runs the client service layer end to end against local chat, hub, model-management and push
 * servers, which the Servers fixture starts once and seeds for the whole class. The test
 * constructor signs out of the cloud and the chat server and waits until the status reads signed
 * out. Most tests then call SignIn, which registers the cloud observer, logs in and polls until
 * the chat sign-in completes. The services are process-wide singletons and the fixture's data is
 * shared, so tests that change server settings, token bindings or event subscriptions restore them
 * in finally blocks. Parallel test execution is turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.DBManager;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Service.Impl;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.SingleSignOn;
using SmartMonkey.Common;
using Xunit;
using ManagedModel = Autodesk.RevitServer.Management.Client.ObjectModel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartMonkey.Services.Tests
{
    /// <summary>
    /// The replacements on the tests' ports (App.config): chat server 18622, hub registry 18623 (with one business
    /// hub of two projects a page, and another user's personal hub), model management 18624, push service 18625.
    /// </summary>
    public sealed class Servers : IDisposable
    {
        public readonly ModelServices.ModelServiceHost Models = new ModelServices.ModelServiceHost(18624);
        public readonly PushServer.PushServer Push = new PushServer.PushServer(18625, "sub-key");
        public readonly Guid CatalogProject = Guid.NewGuid();
        public readonly Guid Model = Guid.NewGuid();
        /// <summary>
        /// Filled by StartHub with the hub projects in the order Tower, Bridge, Depot. With two
        /// projects a page, Depot is on the second page.
        /// </summary>
        public Project[] Projects;

        public Servers()
        {
            // StartChat reads Push.Address. Field initialisers run before this constructor body,
            // so Push and Hub already exist here.
            StartChat();
            StartHub();
            // The external service with id p-Tower links this catalog project to the first hub
            // project, whose id AddProject builds as "p-" plus its name. The tests read that link
            // back as ActiveA360ProjectId.
            Models.Projects.Add(new ManagedModel.Project { Id = CatalogProject, Name = "Tower", ExternalServices = new[] { new ManagedModel.ExternalService { Id = "p-Tower", Name = "hub" } } });
            // Only the first model has a known id, Model, so tests can address it. GetAllModels is
            // expected to list both names in this order.
            Models.Models[CatalogProject] = new List<ManagedModel.Model> { new ManagedModel.Model { Id = Model, Name = "Core.rvt" }, new ManagedModel.Model { Id = Guid.NewGuid(), Name = "Site.rvt" } };
        }

        /// <summary>
        /// Replaced when a test stops the chat server and StartChat creates a new one on the same
        /// port.
        /// </summary>
        public ChatServer.ChatServer Chat { get; private set; }

        public readonly HubService.HubServer Hub = new HubService.HubServer(18623);

        /// <summary>
        /// The business hub and its members (one with no basic info), the signed-in user (the session's token) among
        /// them, and a personal hub of another user.
        /// </summary>
        private void StartHub()
        {
            Hub.Consumers["panel-key"] = "panel-secret";
            var team = Hub.AddHub("Team", HubEdition.Business, "owner");
            Hub.AddHub("Solo", HubEdition.Personal, "acc-solo");
            // Each project id is "p-" followed by the name, and the array keeps creation order:
            // index 0 is the project the catalog links to, and index 2 sits on the second page.
            Projects = new[] { "Tower", "Bridge", "Depot" }.Select(name => Hub.AddProject(team, "p-" + name, name)).ToArray();
            Member(Projects[0], "acc-ann", new BasicInfo { Guid = "ann-adsk", FullName = "Ann Lee", DisplayName = "Ann Lee", Email = "ann@example.com" });
            // Binds the session token and secret to the first member's account, which makes that
            // member the signed-in user. One test rebinds this token to the personal hub's owner
            // and binds it back afterwards.
            Hub.AddUser(Hub.Users["acc-ann"], "ann-token", "ann-secret");
            Member(Projects[0], "acc-bob", new BasicInfo { Guid = "bob-adsk", FullName = "Bob Stone", DisplayName = "Bob Stone", Email = "bob@example.com" });
            Member(Projects[2], "acc-carol", new BasicInfo { Guid = "carol-adsk", FullName = "Carol Stone", DisplayName = "Carol Stone", Email = "carol@example.com" });
            Member(Projects[2], "acc-dave", new BasicInfo { Guid = "dave-adsk", FullName = "Dave Page", DisplayName = "Dave Page" });
            // An account with null basic info; the project refresh test expects it to be left out
            // of the users mapped to the chat server.
            Member(Projects[2], "acc-nobody", null);
        }

        /// <summary>A chat server (again) on 18622 that knows the client's version and the push service.</summary>
        public void StartChat()
        {
            Chat = new ChatServer.ChatServer(18622)
            {
                ClientVersion = new ClientVersionControlDTO { AcceptableLowestVersion = new Version(1, 0, 0, 0), LatestVersion = new Version(1, 0, 0, 13) },
                NotProps = new NotPropsDTO(Push.Address.ToString(), "sub-key", "cipher") { ChannelNamespace = "test" }
            };
        }

        /// <summary>
        /// Registers an account with no token of its own and adds it to the members of one project.
        /// </summary>
        private void Member(Project project, string accountId, BasicInfo info)
        {
            Hub.AddUser(new User { AccountId = accountId, BasicInfo = info });
            Hub.AddMember(project, accountId);
        }

        public void Dispose()
        {
            // Chat may be the replacement that StartChat created after the outage test disposed
            // the first server.
            Chat.Dispose();
            Push.Dispose();
            Models.Dispose();
            Hub.Dispose();
        }
    }

    public partial class ServicesTests : IClassFixture<Servers>
    {
        private readonly Servers _servers;
        private readonly ISignInManager _signIn = ServiceFactory.CreateSignInManager();

        /// <summary>Each test starts signed out of both the cloud and the chat server, with no observer.</summary>
        public ServicesTests(Servers servers)
        {
            _servers = servers;
            // Logs out of the cloud first, then the chat server, then drops the observer, so a
            // later cloud login signs in to chat only where a test registers the observer or calls
            // a follow-up.
            ManageWebServiceUI.GetInstance().Logout();
            _signIn.SignOutSmartMonkey();
            _signIn.UnRegisterOxygenObserver();
            Until(() => _signIn.SignInStatus == SMKSignInStatus.SignedOut);
        }

        /// <summary>
        /// Checks the condition before the deadline, so a condition that already holds passes even
        /// with zero seconds. Otherwise it polls every 50 ms and fails through Assert.True once the
        /// time runs out, with the sign-in status in the message.
        /// </summary>
        private static void Until(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out; sign-in status " + ServiceFactory.CreateSignInManager().SignInStatus);
                Thread.Sleep(50);
            }
        }

        /// <summary>Signs in to the cloud and, through the observer, to the chat server; the user's id.</summary>
        private string SignIn()
        {
            // The observer is registered before Login so that the cloud login goes on to the chat
            // sign-in.
            _signIn.RegisterOxygenObserver();
            ManageWebServiceUI.GetInstance().Login();
            Until(() => _signIn.SignInStatus == SMKSignInStatus.SignedIn);
            // The disk cache is loaded just after the status is set.
            Thread.Sleep(500);
            return UserService.GetCurrentUserId();
        }

        [Fact]
        public void BootstrapRegistersTheProductAndTheObserverAndSignsInAnExistingCloudSessionAndShutdownUndoesIt()
        {
            // Logs in to the cloud without an observer, so the chat sign-in checked below has to
            // come from Bootstrap finding this existing session.
            ManageWebServiceUI.GetInstance().Login();
            IAddonService addon = ServiceFactory.CreateAddonService();

            addon.Bootstrap("REVIT");

            Assert.Same(addon, ServiceFactory.CreateAddonService());
            Assert.Equal("REVIT", addon.ProductName);
            // Bootstrap adds the product name as a product token to the shared HTTP client's
            // User-Agent header.
            Assert.Contains(Autodesk.RevitServer.Management.Client.HttpClientHelper.HttpClient.DefaultRequestHeaders.UserAgent, p => p.Product != null && p.Product.Name == "REVIT");
            // The constructor unregistered any earlier observer, so the single one here is
            // Bootstrap's.
            Assert.Single(ManageWebServiceUI.GetInstance().Observers);
            Until(() => _signIn.SignInStatus == SMKSignInStatus.SignedIn);
            Assert.True(_signIn.IsSignedInSMK());

            string me = UserService.GetCurrentUserId();
            var signedOut = new List<string>();
            Action<SignOutEventArgs> onSignOut = args => signedOut.Add(args.UserId);
            SignOutEvent.Instance.Subscribe(onSignOut);
            try
            {
                // Shutdown removes the observer and signs out of chat, raising the sign-out event
                // with the current user's id.
                addon.Shutdown();

                Assert.Empty(ManageWebServiceUI.GetInstance().Observers);
                Until(() => signedOut.Contains(me));
                // The cloud session stays, so the sign-out's reconnect signs in again.
                Until(() => _signIn.SignInStatus == SMKSignInStatus.SignedIn);
            }
            finally
            {
                SignOutEvent.Instance.Unsubscribe(onSignOut);
            }
        }

        [Fact]
        public void SignInRegistersTheCloudUserCachesItsCredentialAndProfileAndLoadsItsDiskCache()
        {
            // Registers the chat user for the signed-in member's id before sign-in, which gives
            // the id that SignIn should return.
            string id = RestfulAPI.UpdateSmartMonkeyUser(new UserDTO { AutodeskID = "ann-adsk" }).UserId.ToString();
            // Writes the entry to disk and then removes it from memory. Finding it again after
            // sign-in therefore shows that the disk cache was loaded.
            MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(id).LastTalkDataCache.Add("kept-chat");
            MonkeyDataCache.Serialize(id);
            MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(id).LastTalkDataCache.Remove("kept-chat");

            Assert.Equal(id, SignIn());

            Assert.Equal("Ann Lee", UserService.GetInstance().Profile.DisplayName);
            Assert.Equal("ann@example.com", UserService.GetInstance().Profile.ContactInfo.Email);
            Assert.Equal("ann", UserService.GetInstance().GetAutodeskUserName());
            Assert.Equal("Ann Lee", _servers.Chat.GetUser(id).DisplayName);
            // Polled, because the fixed pause in SignIn may not cover the time the cache load
            // takes.
            Until(() => MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(id).LastTalkDataCache.FriendOrGroupIds.Contains("kept-chat"));
        }

        [Fact]
        public void SignInEndsUnentitledOutOfDateOrUnavailable()
        {
            // Cloud login without the observer, so only the explicit FollowupA360SignIn calls
            // below drive the chat sign-in.
            ManageWebServiceUI.GetInstance().Login();
            var versions = new List<VersionUpdateEventArgs>();
            Action<VersionUpdateEventArgs> onVersion = versions.Add;
            VersionUpdateEvent.Instance.Subscribe(onVersion);
            var version = _servers.Chat.ClientVersion;
            _servers.Chat.ClientVersion = new ClientVersionControlDTO { AcceptableLowestVersion = new Version(2, 0, 0, 0), LatestVersion = new Version(2, 0, 0, 0) };
            try
            {
                // Out of date: the update is announced and nothing signs in.
                _signIn.FollowupA360SignIn(false);
                Until(() => versions.Count == 1);
                Assert.Equal(VersionUpdateType.OutOfDate, versions[0].Type);
                // The status stays at ProcessingSignIn, and no chat credential is stored.
                Assert.Equal(SMKSignInStatus.ProcessingSignIn, _signIn.SignInStatus);
                Assert.Null(UserService.GetInstance().UserCredential);

                // The chat server's sign-in down: retried with back-off (about 31 s), then unavailable.
                _servers.Chat.ClientVersion = version;
                _servers.Chat.SignInAvailable = false;
                // With true the status reads Reconnecting at once; the 45-second limit leaves
                // margin over the back-off.
                _signIn.FollowupA360SignIn(true);
                Assert.Equal(SMKSignInStatus.Reconnecting, _signIn.SignInStatus);
                Until(() => _signIn.SignInStatus == SMKSignInStatus.ServiceUnavailable, 45);

                // A user whose only hub is personal (the session's token is theirs), the business hub stored: unentitled;
                // a refresh of the cloud token then gives no chat credential.
                _servers.Chat.SignInAvailable = true;
                // Rebinding the session token to the account whose only hub is personal makes that
                // account the signed-in user; the finally block binds it back.
                _servers.Hub.AddUser(new User { AccountId = "acc-solo" }, "ann-token", "ann-secret");
                _signIn.FollowupA360SignIn(false);
                Until(() => _signIn.SignInStatus == SMKSignInStatus.A360Unentitled);
                // The chat user count is taken before the refresh, so an unchanged count shows
                // that the refresh registered no new chat user.
                int users = _servers.Chat.Users.Count;
                _signIn.RegisterOxygenObserver();
                ManageWebServiceUI.GetInstance().RefreshToken();
                // A fixed pause, because success here means that nothing changed, and that cannot
                // be polled for.
                Thread.Sleep(1000);
                Assert.Null(UserService.GetInstance().UserCredential);
                Assert.Equal(users, _servers.Chat.Users.Count);
            }
            finally
            {
                // Restores the subscription, the version, the availability and the token binding
                // even when an assertion fails, since later tests share the fixture and the
                // services.
                VersionUpdateEvent.Instance.Unsubscribe(onVersion);
                _servers.Chat.ClientVersion = version;
                _servers.Chat.SignInAvailable = true;
                _servers.Hub.AddUser(_servers.Hub.Users["acc-ann"], "ann-token", "ann-secret");
            }
        }

        [Fact]
        public void SignOutWritesTheCacheAndClearsTheCredentialAndATokenRefreshRegistersAgain()
        {
            string me = SignIn();
            var before = UserService.GetInstance().UserCredential;
            ManageWebServiceUI.GetInstance().RefreshToken();
            // Polls until the token differs. The user id stays the same, so the refresh registers
            // the same chat user again.
            Until(() => UserService.GetInstance().UserCredential.Token != before.Token);
            Assert.Equal(before.UserId, UserService.GetInstance().UserCredential.UserId);

            var lastTalks = MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(me).LastTalkDataCache;
            // Added only in memory and removed after sign-out before the disk cache is reloaded.
            // Finding it then shows that sign-out wrote the cache.
            lastTalks.Add("written-at-sign-out");
            var events = new List<string>();
            Action<PreSignOutEventArgs> onPreSignOut = args => events.Add("pre");
            Action<SignOutEventArgs> onSignOut = args => events.Add("out " + args.UserId);
            PreSignOutEvent.Instance.Subscribe(onPreSignOut);
            SignOutEvent.Instance.Subscribe(onSignOut);
            try
            {
                _signIn.SignOutA360();
            }
            finally
            {
                PreSignOutEvent.Instance.Unsubscribe(onPreSignOut);
                SignOutEvent.Instance.Unsubscribe(onSignOut);
            }

            // The pre-sign-out event comes first and the sign-out event, with the signed-in user's
            // id, comes last.
            Assert.Equal("pre", events.First());
            Assert.Equal("out " + me, events.Last());
            Assert.Equal(SMKSignInStatus.SignedOut, _signIn.SignInStatus);
            Assert.Null(UserService.GetInstance().UserCredential);
            Assert.False(_signIn.IsSignedInA360());
            lastTalks.Remove("written-at-sign-out");
            MonkeyDataCache.DeSerialize(me);
            Assert.Contains("written-at-sign-out", MonkeyDataCache.MonkeyDataCacheInstance.GetMonkeyDataCacheItem(me).LastTalkDataCache.FriendOrGroupIds);
        }

        [Fact]
        public void ProjectsComeFromTheHubPagedAndAggregatedWithTheirMembersMappedByTheChatServerAndTheActiveProjectsModels()
        {
            string me = SignIn();
            IProjectService projects = ServiceFactory.CreateProjectService();
            // True because the hub registry holds the business hub and its three projects.
            Assert.True(projects.HasNonPersonalHubs());
            // A document with only a project id is enough to map it, through the model server's
            // external service, to hub project p-Tower.
            projects.OnRevitDocumentChanged(new CentralFileInfo { ProjectId = _servers.CatalogProject });
            Assert.Equal("p-Tower", MonkeyDataCacheManager.GetProjectCache(me).ActiveA360ProjectId);

            // Mono has no PresentationFramework: the refresh stops where the caches are merged through WPF's collection views.
            Exception stop = null;
            // Record.Exception returns null when RefreshProjects does not throw, so the loop keeps
            // calling until a call throws; the exception is then checked.
            Until(() => (stop = Record.Exception(() => projects.RefreshProjects())) != null);
            Assert.Contains("PresentationFramework", stop.ToString());
            // Dave is a member of the third project, on the second page; the member with no basic info is left out.
            Assert.Contains("dave-adsk", _servers.Chat.Users.Select(u => u.AutodeskID));
            Assert.DoesNotContain(_servers.Chat.Users, u => u.AutodeskID == null);
            // The catalog project's models as the adapter lists them, in the server's order.
            Assert.Equal(new[] { "Core.rvt", "Site.rvt" }, Autodesk.SmartMonkey.SDK.ServiceClientFacade.GetA360Adapter().GetAllModels(_servers.CatalogProject).Select(m => m.ModelName));
        }

        [Fact]
        public void TheActiveDocumentIsMappedToItsHubProjectAndItsSynchronisationIsAnActivityOnTheChatServer()
        {
            string me = SignIn();
            IProjectService projects = ServiceFactory.CreateProjectService();
            string model = _servers.Model.ToString();
            // The project id, central model id and file name together set the active project,
            // model and hub project in the user's project cache.
            projects.OnRevitDocumentChanged(new CentralFileInfo { ProjectId = _servers.CatalogProject, CentralModelId = model, CentralFileName = "Core.rvt" });
            var cache = MonkeyDataCacheManager.GetProjectCache(me);
            Assert.Equal(_servers.CatalogProject, cache.ActiveProjectId);
            Assert.Equal(model, cache.ActiveCentralModelId);
            Assert.Equal("p-Tower", cache.ActiveA360ProjectId);

            // A sync with a message posts a State activity. The polling below matches it by the
            // model's id and name and by an attachment that holds the message.
            projects.OnRevitDocumentSynchronizedWithCentral(CollaborationActionType.None, CollaborationFollowupActionType.None, "walls moved");

            Until(() => RestfulAPI.GetActivities(new Activities_Get_Request { ParticipantIds = new List<string> { me } }).Activities
                .Any(a => a.Verb == ActivityVerb.State && a.Object.Id == model && a.Object.DisplayName == "Core.rvt" && a.Attachments.Any(x => x.Message == "walls moved")));
        }

        [Fact]
        public void TheUserSearchAndTheHubProfilesGiveChatUsersWithTheirRelationToTheUser()
        {
            string me = SignIn();
            Assert.Equal("ann-adsk", UserService.GetInstance().GetAutodeskId());
            IUserService users = ServiceFactory.CreateUserService();
            // Maps the hub profile to a chat user. Adding it to the contact cache is what makes it
            // a Friend in the search results.
            var carol = RestfulAPI.MapA360ProUsers(new[] { new UserDTO { AutodeskID = "carol-adsk", DisplayName = "Carol Stone" } }).Single();
            MonkeyDataCacheManager.GetContactCache(me).Add(new ContactDecorator(new ContactDTO(carol), me));

            // Sorted by user name so that the asserted arrays do not depend on the order the
            // search returns.
            var found = users.SearchUsers("stone").OrderBy(u => u.User.UserName).ToList();

            Assert.Equal(new[] { "Bob Stone", "Carol Stone" }, found.Select(u => u.User.UserName));
            Assert.Equal(new[] { RelationWithMe.Stranger, RelationWithMe.Friend }, found.Select(u => u.RelationWithMe).ToArray());
            Assert.Equal(carol.Id.ToString(), found[1].User.UserId);
            // The profile fetched from the hub must have the same id as the first search result,
            // so the search and the profile lookup map the account to one chat user.
            UserDTO bob = users.GetProfile("acc-bob", "token");
            Assert.Equal(found[0].User.UserId, bob.Id.ToString());
            Assert.Equal("bob@example.com", bob.ContactInfo.Email);
        }

        /// <summary>
        /// Builds a push message in single-quoted JSON: a Head naming the message type and a
        /// Payload holding the Base64 UTF-8 form of an empty JSON object. For CHAT the result is
        /// {'Head':'CHAT','Payload':'e30='}.
        /// </summary>
        private static string Packaged(string head)
        {
            return "{'Head':'" + head + "','Payload':'" + Convert.ToBase64String(Encoding.UTF8.GetBytes("{}")) + "'}";
        }

        [Fact]
        public void PushSubscribesTheUsersChannelAMessageSetsItsFlagsStopUnsubscribesAndNoPushSettingsTurnPushOff()
        {
            string me = SignIn();
            var broker = MessagingBroker.Instance();
            // The chat server's channel namespace "test", an underscore, then the user id.
            string channel = "test_" + me;
            Assert.True(broker.Start());
            Until(() => _servers.Push.HasSubscriber(channel));

            _servers.Push.Publish(channel, Packaged("CHAT"));
            // A CHAT message also sets the NOTIFICATION flag but neither activity flag; an
            // ACTIVITY message sets both the active-model and active-project flags.
            Until(() => MessagingBroker.IsFlagOn(MessageType.CHAT));
            Assert.True(MessagingBroker.IsFlagOn(MessageType.NOTIFICATION));
            Assert.False(MessagingBroker.IsFlagOn(MessageType.ACTIVITY_ACTIVE_MODEL));
            _servers.Push.Publish(channel, Packaged("ACTIVITY"));
            Until(() => MessagingBroker.IsFlagOn(MessageType.ACTIVITY_ACTIVE_MODEL) && MessagingBroker.IsFlagOn(MessageType.ACTIVITY_ACTIVE_PROJECT));

            // Stop clears the flags and unsubscribes, so a CHAT message published afterwards
            // leaves the flag off. The fixed pause gives that message time to arrive.
            Assert.True(broker.Stop());
            Assert.False(MessagingBroker.IsFlagOn(MessageType.CHAT));
            _servers.Push.Publish(channel, Packaged("CHAT"));
            Thread.Sleep(1000);
            Assert.False(MessagingBroker.IsFlagOn(MessageType.CHAT));

            var props = _servers.Chat.NotProps;
            // With no notification properties from the chat server, Start fails and push is
            // reported as turned off.
            _servers.Chat.NotProps = null;
            try
            {
                Assert.False(broker.Start());
                Assert.False(MessagingBroker.IsPushNotificationEnabled());
            }
            finally
            {
                _servers.Chat.NotProps = props;
            }
        }

        [Fact]
        public void TheTimersHandTheNotificationsToTheUIRefreshTheProfileAndBeat()
        {
            string me = SignIn();
            // Keeps this user's credential while another member registers and sends the message.
            // The other member must be the sender, since the test later expects that name as the
            // notification's sender; the credential is put back afterwards.
            var mine = RestfulAPI.Credential;
            RestfulAPI.UpdateSmartMonkeyUser(new UserDTO { AutodeskID = "bob-adsk", DisplayName = "Bob Stone" });
            RestfulAPI.SendMessage(new Message_Send_Request { ChatType = ChatType.OneOnOne, ToId = me, Message = "hello" });
            RestfulAPI.Credential = mine;
            var timers = TimerManager.GetInstance();
            ObservableCollection<NotificationDataBindingDecorator> informed = null;
            int popups = 0, profiles = 0;
            // The UI hooks are replaced by a capture and counters, and set back to null in
            // finally.
            timers.HandleInformItemsDel = items => informed = items;
            timers.ShowPopupNotificationsDel = () => popups++;
            UserService.GetInstance().UpdateUserProfileToPanelDel = () => profiles++;
            try
            {
                timers.StartTimers();

                Until(() => informed != null && popups == 1);
                // Exactly one private message, from the other member. The timers hand over the
                // same collection that the user's notification cache holds.
                var note = Assert.Single(informed);
                Assert.IsType<PrivateMessageInformItemsDecorator>(note);
                Assert.Equal("Bob Stone", note.FromName);
                Assert.Same(informed, MonkeyDataCacheManager.GetNotificationDataCache(me).InformItems);
                Until(() => profiles > 0);
                // The heartbeat timer reports the signed-in user to the chat server.
                Until(() => _servers.Chat.Heartbeats.ContainsKey(me));
            }
            finally
            {
                timers.StopTimers();
                timers.HandleInformItemsDel = null;
                timers.ShowPopupNotificationsDel = null;
                UserService.GetInstance().UpdateUserProfileToPanelDel = null;
            }
        }

        [Fact]
        public void AnOutageOfTheChatServerKeepsTheCredentialAndItsRecoverySignsInAgain()
        {
            SignIn();
            var timers = TimerManager.GetInstance();
            var cleared = new List<bool>();
            bool recovered = false;
            // Records at each sign-out whether the credential had already been cleared; the test
            // requires that it never was.
            Action<SignOutEventArgs> onSignOut = args => cleared.Add(UserService.GetInstance().UserCredential == null);
            // Becomes true once any network event reports the chat service available again.
            Action<NetworkBrokenEventArgs> onBroken = args => recovered |= args.isSMKServiceAvailable;
            SignOutEvent.Instance.Subscribe(onSignOut);
            NetworkBrokenEvent.Instance.Subscribe(onBroken);
            try
            {
                timers.StartTimers();
                // Stops the chat server while the timers run; the timers' failures lead to the
                // sign-out recorded above.
                _servers.Chat.Dispose();
                Until(() => cleared.Count > 0);
                Assert.NotEqual(SMKSignInStatus.SignedIn, _signIn.SignInStatus);

                // A new chat server on the same port with the same settings; recovery is allowed
                // up to 40 seconds.
                _servers.StartChat();
                Until(() => recovered && _signIn.SignInStatus == SMKSignInStatus.SignedIn, 40);
                Assert.DoesNotContain(true, cleared);
                Assert.NotNull(UserService.GetInstance().UserCredential);
            }
            finally
            {
                timers.StopTimers();
                SignOutEvent.Instance.Unsubscribe(onSignOut);
                NetworkBrokenEvent.Instance.Unsubscribe(onBroken);
            }
        }

        [Fact]
        public void OnlyNotificationsWithADecoratorAreExtractedEachToItsKindAndToAll()
        {
            // Mixed types and a null entry. Only the direct and project messages end up in the
            // inform and all collections, in input order, as ids 1 and 3.
            var notifications = new List<NotificationData>
            {
                new NotificationData { Type = NotificationType.DirectMessage, NotificationId = "1" },
                new NotificationData { Type = NotificationType.ModelUpdate, NotificationId = "2" },
                new NotificationData { Type = NotificationType.ProjectMessage, NotificationId = "3" },
                null
            };
            var inform = new ObservableCollection<NotificationDataBindingDecorator>();
            var action = new ObservableCollection<NotificationDataBindingDecorator>();
            var workSharing = new ObservableCollection<NotificationDataBindingDecorator>();
            var all = new ObservableCollection<NotificationDataBindingDecorator>();

            NotificationService.ExtractNotifications(notifications, inform, action, workSharing, all);

            Assert.Equal(new[] { "1", "3" }, inform.Select(n => n.NotificationId));
            Assert.Equal(new[] { "1", "3" }, all.Select(n => n.NotificationId));
        }
    }
}
