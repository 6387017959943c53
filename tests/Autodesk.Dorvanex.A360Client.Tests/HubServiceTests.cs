/*
 * Runs the hub, project, user and data clients against an in-process HubServer built once by a
 * shared fixture, and checks both what they return and the error codes they raise. Tests that
 * enable the extension or upload documents change that shared state, and the assembly attribute
 * stops tests running in parallel. Clients come from A360ClientFactory with consumer credentials
 * the server accepts, while each request carries its own user token. One test swaps the client's
 * static configuration section by reflection and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using Autodesk.Dorvanex.A360Client;
using Autodesk.Dorvanex.A360Client.DataClient;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.HubClient;
using Autodesk.Dorvanex.A360Client.ProjectClient;
using Autodesk.Dorvanex.A360Client.UserClient;
using Autodesk.Dorvanex.Http;
using HubService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.Dorvanex.A360Client.Tests
{
    /// <summary>
    ///     The replacement hub service on the registry address of App.config, holding three hubs (one personal),
    ///     their projects and three users.
    /// </summary>
    public sealed class HubServiceFixture : IDisposable
    {
        /// <summary>
        /// The port comes from the hub address of a default request, so the server listens where
        /// the configured client endpoint points.
        /// </summary>
        public readonly HubServer Server = new HubServer(new GetHubsRequest("token").Hub.Port);
        public readonly Hub Personal, Team, Other;

        public HubServiceFixture()
        {
            // Matches Credentials; a client signing with any other secret fails authentication.
            Server.Consumers["test-key"] = "test-secret";
            // The first two hubs share one owner and the third has another, which the hub-listing
            // tests rely on.
            Personal = Server.AddHub("Alice's hub", HubEdition.Personal, "alice");
            Team = Server.AddHub("Team hub", HubEdition.Business, "alice");
            Other = Server.AddHub("Other hub", HubEdition.Business, "bob");
            Server.AddProject(Personal, "p0", "Sketches");
            var tower = Server.AddProject(Team, "p1", "Tower");
            Server.AddProject(Team, "p2", "Bridge");
            // A document project, left out of every project listing.
            Server.AddProject(Team, "p3", "Notes", ProjectType.Document);
            Server.AddProject(Team, "p4", "Tunnel");
            var dam = Server.AddProject(Other, "q1", "Dam");
            foreach (var name in new[] { "Alice Archer", "Bob Builder", "Carol Alison" })
            {
                // The id is the first word of the display name in lower case; it also forms the
                // user's token and email.
                var id = name.Split(' ')[0].ToLowerInvariant();
                Server.AddUser(new User { AccountId = id, BasicInfo = new BasicInfo { DisplayName = name, Email = id + "@example.com" } }, "token-" + id);
            }
            // Tower has three members with only the first as admin. Dam, in the other hub, has the
            // first user too, which is why that user turns up twice in the cross-hub search.
            Server.AddMember(tower, "alice", MembershipType.Admin);
            Server.AddMember(tower, "bob");
            Server.AddMember(tower, "carol");
            Server.AddMember(dam, "alice");
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class HubServiceTests : IClassFixture<HubServiceFixture>
    {
        private static readonly A360Credentials Credentials = new BasicCredentials("test-key", "test-secret");
        private readonly HubServiceFixture _service;

        public HubServiceTests(HubServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Asserts that the call throws the client exception and returns its error code for
        /// comparison.
        /// </summary>
        private static async Task<ErrorCode> Fails(Func<Task> call)
        {
            return (await Assert.ThrowsAsync<A360ClientSDKException>(call)).ErrorCode;
        }

        /// <summary>
        /// Takes alternating names and contents and writes each file into a new temp folder,
        /// returning a map from name to full path. Files("a.rvt", "v1") writes one file; an odd
        /// count throws on the missing content.
        /// </summary>
        private static Dictionary<string, string> Files(params string[] namesAndContents)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var files = new Dictionary<string, string>();
            for (var i = 0; i < namesAndContents.Length; i += 2)
            {
                files[namesAndContents[i]] = Path.Combine(folder, namesAndContents[i]);
                File.WriteAllText(files[namesAndContents[i]], namesAndContents[i + 1]);
            }
            return files;
        }

        [Fact]
        public async Task GetsHubsFromTheHubListAndTheAccountSites()
        {
            var client = A360ClientFactory.CreateHubClient(Credentials);
            var hubs = (await client.GetHubsAsync(new GetHubsRequest("token-alice"))).Hubs;
            // Hubs come back in the order the fixture added them.
            Assert.Equal(new[] { "Alice's hub", "Team hub", "Other hub" }, hubs.Select(x => x.Name));
            Assert.Equal(new[] { HubEdition.Personal, HubEdition.Business }, hubs.Take(2).Select(x => x.Edition).ToArray());
            Assert.Equal(_service.Team.SiteUrl, hubs[1].SiteUrl);

            // With the "Development" account server the hubs come from the account's sites.
            var field = typeof(A360ClientFactory).Assembly.GetType("Autodesk.Dorvanex.A360Client.Configuration.A360ClientConfigurator")
                .GetField("_section", BindingFlags.NonPublic | BindingFlags.Static);
            // Kept so the finally block can put the App.config section back.
            var configured = field.GetValue(null);
            // A new instance of the same section type, made through its non-public constructor.
            var section = (ConfigurationSection)Activator.CreateInstance(configured.GetType(), true);
            // Points the hub endpoint at the test server's port and selects the account server.
            var reader = XmlReader.Create(new StringReader("<dorvanex.a360client><a360hubendpoint scheme=\"http\" host=\"127.0.0.1\" port=\"" +
                _service.Server.Address.Port + "\" /><account server=\"Development\" /></dorvanex.a360client>"));
            reader.MoveToContent();
            // ConfigurationSection fills itself from the XML through its non-public
            // DeserializeSection.
            typeof(ConfigurationSection).GetMethod("DeserializeSection", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(section, new object[] { reader });
            field.SetValue(null, section);
            try
            {
                Assert.Equal(new[] { "Alice's hub", "Team hub" }, (await client.GetHubsAsync(new GetHubsRequest("token-alice"))).Hubs.Select(x => x.Name));
                // The account id argument picks another user's sites, here the one that owns only
                // the third hub.
                Assert.Equal(new[] { "Other hub" }, (await client.GetHubsAsync(new GetHubsRequest("token-alice", "bob"))).Hubs.Select(x => x.Name));
            }
            finally
            {
                // Restored so the other tests use the configured section again.
                field.SetValue(null, configured);
            }
        }

        [Fact]
        public async Task ChecksAndEnablesTheExtensionOnBusinessHubsOnly()
        {
            var client = A360ClientFactory.CreateHubClient(Credentials);
            // The third hub starts disabled; the state this test sets remains in the fixture for
            // the rest of the run.
            Assert.False((await client.CheckSkyscraperExtensionAsync(new CheckSkyscraperExtensionRequest("t", _service.Other.SiteUrl))).IsEnabled);
            Assert.Equal("Other hub", (await client.EnableSkyscraperExtensionAsync(new EnableSkyscraperExtensionRequest("t", _service.Other.SiteUrl))).Hub.Name);
            Assert.True((await client.CheckSkyscraperExtensionAsync(new CheckSkyscraperExtensionRequest("t", _service.Other.SiteUrl))).IsEnabled);
            // A personal hub cannot have the extension enabled.
            Assert.Equal(ErrorCode.EnableSkyscraperExtensionFail,
                await Fails(() => client.EnableSkyscraperExtensionAsync(new EnableSkyscraperExtensionRequest("t", _service.Personal.SiteUrl))));
        }

        [Fact]
        public async Task GetsProjectsByPageAllPagesAndAcrossTeamHubs()
        {
            var client = A360ClientFactory.CreateProjectClient(Credentials);
            // Start 0, size 2: the first two projects, with a link to the next page.
            var page = await client.GetProjectsAsync(new GetProjectsRequest("t", _service.Team.SiteUrl, 0, 2));
            Assert.Equal(new[] { "Tower", "Bridge" }, page.Projects.Select(x => x.Name));
            Assert.NotNull(page.NextPage);

            // Pages of two (App.config) joined by their Next Page links; the document project is left out.
            var all = await client.GetProjectsAsync(new GetProjectsRequest("t", _service.Team.SiteUrl));
            Assert.Equal(new[] { "Tower", "Bridge", "Tunnel" }, all.Projects.Select(x => x.Name));

            var across = await client.GetAggregatedProjectsAsync(new GetAggregatedProjectsRequest("t"));
            // Only business hubs are joined, so the personal hub's project is missing, and the
            // other hub's project comes last.
            Assert.Equal(new[] { "Tower", "Bridge", "Tunnel", "Dam" }, across.Projects.Select(x => x.Name));
            // Each aggregated project links back to its hub through the hub's site URL.
            Assert.Equal(_service.Other.SiteUrl.ToString(), across.Projects[3].Hub.Links[0].Href);
        }

        [Fact]
        public async Task GetsOneProjectOfItsHub()
        {
            var client = A360ClientFactory.CreateProjectClient(Credentials);
            var project = (await client.GetProjectAsync(new GetProjectRequest("t", _service.Team.SiteUrl, "p2"))).Project;
            Assert.Equal(("Bridge", ProjectType.Group, "Team hub"), (project.Name, project.Type, project.Hub.Name));
            // A project id looked up in a hub that does not hold it gives ProjectNotFound.
            Assert.Equal(ErrorCode.ProjectNotFound, await Fails(() => client.GetProjectAsync(new GetProjectRequest("t", _service.Other.SiteUrl, "p2"))));
        }

        [Fact]
        public async Task GetsAllMembersOfAProject()
        {
            var client = A360ClientFactory.CreateProjectClient(Credentials);
            var members = (await client.GetMembersAsync(new GetMembersRequest("t", _service.Team.SiteUrl, "p1"))).Members;
            Assert.Equal(new[] { "Alice Archer", "Bob Builder", "Carol Alison" }, members.Profiles.Select(x => x.BasicInfo.DisplayName));
            Assert.Equal(new[] { MembershipType.Admin, MembershipType.Member, MembershipType.Member }, members.Memberships.Select(x => x.MembershipType).ToArray());
            // q1 belongs to the other hub, so the team hub reports it as not found.
            Assert.Equal(ErrorCode.ProjectNotFound, await Fails(() => client.GetMembersAsync(new GetMembersRequest("t", _service.Team.SiteUrl, "q1"))));
        }

        [Fact]
        public async Task GetsAUserProfile()
        {
            var client = A360ClientFactory.CreateProjectClient(Credentials);
            Assert.Equal("bob@example.com", (await client.GetUserProfileAsync(new GetUserProfileRequest("t", _service.Team.SiteUrl, "bob"))).UserProfile.BasicInfo.Email);
            // An unknown account id gives UserNotFound.
            Assert.Equal(ErrorCode.UserNotFound, await Fails(() => client.GetUserProfileAsync(new GetUserProfileRequest("t", _service.Team.SiteUrl, "dave"))));
        }

        [Fact]
        public async Task SearchesUsersInAHubAndAcrossTeamHubs()
        {
            var client = A360ClientFactory.CreateUserClient(Credentials);
            var found = await client.SearchUsersAsync(new SearchUsersRequest("t", _service.Team.SiteUrl, "ali"));
            // The term matches the first user's first name and the third user's surname.
            Assert.Equal(new[] { "alice", "carol" }, found.searchedUsers.Select(x => x.AccountId));
            var across = await client.SearchUsersAcrossHubsAsync(new SearchUsersAcrossHubsRequest("t", "ali"));
            // The repeated id shows that each hub's results are joined without removing
            // duplicates.
            Assert.Equal(new[] { "alice", "carol", "alice" }, across.searchedUsers.Select(x => x.AccountId));
        }

        [Fact]
        public async Task UploadsFilesAsADocumentInAFolderAndAsNewVersions()
        {
            var client = A360ClientFactory.CreateDataClient(Credentials);
            var user = new AccessTokenIdentity("token-alice");
            var stored = await client.UploadFilesAsync(new UploadFilesWithFolderRequest(user, _service.Team.SiteUrl, "p1", Files("tower.rvt", "v1"))
            {
                FolderId = "f1",
                Title = "Tower model"
            });
            // A first upload makes version 1 with the given title, the file name and the fixed
            // MIME type.
            Assert.Equal((1, "Tower model", "tower.rvt", "application/vnd.autodesk.r360"), (stored.LatestVersionNo, stored.Title, stored.FileName, stored.MimeType));
            var document = _service.Server.Documents[stored.PermalinkId];
            Assert.Equal(("p1", "f1", "v1"), (document.ProjectId, document.FolderId, System.Text.Encoding.UTF8.GetString(document.Versions[0][0].Content)));

            // Two files with the primary name given become one version holding both files, and the
            // primary name is reported.
            var composite = await client.UploadFilesAsync(new UploadFilesWithFolderRequest(user, _service.Team.SiteUrl, "p1", Files("tower.rvt", "v1", "site.rvt", "s"), "tower.rvt"));
            Assert.Equal(("tower.rvt", 2), (composite.FileName, _service.Server.Documents[composite.PermalinkId].Versions[0].Count));

            // Uploading by permalink adds version 2 under the same permalink and title.
            var next = await client.UploadFilesAsync(new UploadFilesWithPermalinkRequest(user, _service.Team.SiteUrl, stored.PermalinkId, Files("tower.rvt", "v2")));
            Assert.Equal((2, stored.PermanentLinkUrl, "Tower model"), (next.LatestVersionNo, next.PermanentLinkUrl, next.Title));
        }

        [Fact]
        public async Task ErrorsOfTheServiceMapToErrorCodes()
        {
            var client = A360ClientFactory.CreateDataClient(Credentials);
            var user = new AccessTokenIdentity("token-alice");
            var hub = _service.Team.SiteUrl;
            var stored = await client.UploadFilesAsync(new UploadFilesWithFolderRequest(user, hub, "p2", Files("bridge.rvt", "v1")));
            // The same content uploaded again as a new version is refused.
            Assert.Equal(ErrorCode.FileVersionAlreadyExist, await Fails(() => client.UploadFilesAsync(new UploadFilesWithPermalinkRequest(user, hub, stored.PermalinkId, Files("bridge.rvt", "v1")))));
            Assert.Equal(ErrorCode.ModelNotFound, await Fails(() => client.UploadFilesAsync(new UploadFilesWithPermalinkRequest(user, hub, "missing", Files("bridge.rvt", "v2")))));
            Assert.Equal(ErrorCode.ProjectNotFound, await Fails(() => client.UploadFilesAsync(new UploadFilesWithFolderRequest(user, hub, "p9", Files("bridge.rvt", "v1")))));

            var hubs = A360ClientFactory.CreateHubClient(Credentials);
            // This server has no consumer secrets registered, so the signed request fails
            // authentication.
            using (var stranger = new HubServer())
            {
                var strangerHub = stranger.AddHub("Stranger", HubEdition.Business, "eve");
                Assert.Equal(ErrorCode.AuthenticationFail, await Fails(() => hubs.CheckSkyscraperExtensionAsync(new CheckSkyscraperExtensionRequest("t", strangerHub.SiteUrl))));
            }
            // A client made again with other credentials signs with those.
            var otherSecret = A360ClientFactory.CreateHubClient(new BasicCredentials("test-key", "other-secret"));
            Assert.Equal(ErrorCode.AuthenticationFail, await Fails(() => otherSecret.GetHubsAsync(new GetHubsRequest("token-alice"))));
            // No answer at all (nothing listens on the discard port) is the timeout the panel reports as unavailable.
            var unreachable = new CheckSkyscraperExtensionRequest("t", new Uri("http://127.0.0.1:9/")) { RetryOptions = new RetryOptions() };
            Assert.Equal(ErrorCode.RequestTimeout, await Fails(() => hubs.CheckSkyscraperExtensionAsync(unreachable)));
        }
    }
}
