/*
 * Checks the project, model and user clients that ManagementClientFactory makes against a fresh
 * local ModelServiceHost per test. Each server is seeded with project Tower (V7), holding models
 * Core and Shell, each with users ann and bob. Requests reach the server through an
 * EndpointElement built from the server's own port and the management path. Two tests change the
 * factory's static BeforeSendRequest hook or DefaultRetryOptions and restore them in finally,
 * because those settings outlive the test. Dispose stops the server.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Http;
using Autodesk.RevitServer.Management.Client;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using ModelServices;
using Xunit;

namespace Autodesk.RevitServer.Management.Client.Tests
{
    /// <summary>
    ///     The project, model and user clients, made by the factory as the project browser makes them, against the
    ///     local model management service.
    /// </summary>
    public class ManagementClientTests : IDisposable
    {
        /// <summary>
        /// Made without a port. The port it listens on is read back through Port when building the
        /// endpoint.
        /// </summary>
        private readonly ModelServiceHost _server = new ModelServiceHost();
        private readonly ManagementClientFactory _factory = new ManagementClientFactory();
        private readonly Project _project = new Project { Id = Guid.NewGuid(), Name = "Tower", Version = ProjectVersion.V7 };

        public ManagementClientTests()
        {
            _server.Projects.Add(_project);
            _server.Models[_project.Id] = new[] { "Core", "Shell" }
                .Select(n => new Model { Id = Guid.NewGuid(), Name = n, Users = new[] { "ann", "bob" } }).ToList();
        }

        /// <summary>
        /// A new element on each read, so a change to one request's endpoint never reaches another
        /// request.
        /// </summary>
        private EndpointElement Endpoint => new EndpointElement { Scheme = "http", Host = "127.0.0.1", Port = _server.Port, Path = "management" };

        /// <summary>
        /// Copies the id, name and users into a new Model, so edits to request.Model change what is
        /// sent, not the server's stored object.
        /// </summary>
        private ModelRequest ForModel(Model model) =>
            new ModelRequest { Endpoint = Endpoint, Project = _project, Model = new Model { Id = model.Id, Name = model.Name, Users = model.Users } };

        [Fact]
        public async Task ListsGetsAddsAndUpdatesProjects()
        {
            // Old is V4, so the unfiltered list has 2 projects and the V7 or V9 filter leaves only
            // Tower.
            _server.Projects.Add(new Project { Id = Guid.NewGuid(), Name = "Old", Version = ProjectVersion.V4 });
            var client = _factory.CreateProjectClient();

            Assert.Equal(2, (await client.GetAll(new GetAllProjectsRequest { Endpoint = Endpoint })).Count());
            var filtered = new GetAllProjectsRequest { Endpoint = Endpoint, ProjectVersions = { ProjectVersion.V7, ProjectVersion.V9 } };
            Assert.Equal("Tower", (await client.GetAll(filtered)).Single().Name);
            Assert.Equal(ProjectVersion.V7, (await client.Get(new ProjectRequest { Endpoint = Endpoint, Project = _project })).Version);

            // The nested initializer sets Name and Version on the Project the request already
            // holds. The id comes back from the server.
            var added = await client.Add(new ProjectRequest { Endpoint = Endpoint, Project = { Name = "New", Version = ProjectVersion.V11 } });
            Assert.NotEqual(Guid.Empty, added.Id);
            added.Name = "Renamed";
            await client.Update(new ProjectRequest { Endpoint = Endpoint, Project = added });
            // Checked on the server's own list, so the assertion shows the update arrived rather
            // than just changing the local object.
            Assert.Equal("Renamed", _server.Projects.Single(p => p.Id == added.Id).Name);
        }

        [Fact]
        public async Task ListsGetsRenamesRecoversDeletesAndRelinquishesModels()
        {
            var client = _factory.CreateModelClient();
            var core = _server.Models[_project.Id][0];
            var shell = _server.Models[_project.Id][1];

            // A deleted model drops out of the default list but is still returned, with a
            // DeletedTime, when deleted models are included.
            await client.Delete(ForModel(shell));
            Assert.Equal(new[] { "Core" }, (await client.GetAll(new ModelRequest { Endpoint = Endpoint, Project = _project })).Select(m => m.Name));
            var all = await client.GetAll(new ModelRequest { Endpoint = Endpoint, Project = _project, IncludeDeletedModels = true });
            Assert.NotNull(all.Single(m => m.Name == "Shell").DeletedTime);

            // Recover sends the deletion time, which is all that tells it from a rename.
            Assert.Null((await client.Recover(ForModel(shell))).DeletedTime);
            // After recovery both models are listed again.
            Assert.Equal(2, (await client.GetAll(new ModelRequest { Endpoint = Endpoint, Project = _project })).Count());

            // One request carries the rename and then the relinquish, so the relinquish also sends
            // the new name.
            var request = ForModel(core);
            request.Model.Name = "Core 2";
            Assert.Equal("Core 2", (await client.Rename(request)).Name);
            request.Model.Users = new[] { "bob" };
            // Sending Users as just bob leaves bob as the only user, which the fresh Get below
            // confirms along with the name.
            Assert.Equal(new[] { "bob" }, (await client.RelinquishUsers(request)).Users);
            var read = await client.Get(ForModel(core));
            Assert.Equal("Core 2", read.Name);
            Assert.Equal(new[] { "bob" }, read.Users);
        }

        [Fact]
        public async Task ReadsTheCurrentUsersAccess()
        {
            // The id in the request must match this seeded user for IsAuthorized to come back
            // true.
            _server.Users["u-1"] = new User { Id = "u-1", IsAuthorized = true };
            var request = new UserRequest { Endpoint = Endpoint, User = new User { Id = "u-1" } };

            Assert.True((await _factory.CreateUserClient().GetUserInformationAsync(request)).IsAuthorized);
        }

        [Fact]
        public async Task AMissingModelIsA404WithoutRetries()
        {
            var attempts = 0;
            // The hook runs before each send. One attempt in total shows a 404 is not retried.
            ManagementClientFactory.BeforeSendRequest = m => attempts++;
            try
            {
                var e = await Assert.ThrowsAsync<HttpRequestStatusException>(
                    () => _factory.CreateModelClient().Get(ForModel(new Model { Id = Guid.NewGuid() })));
                Assert.Equal(HttpStatusCode.NotFound, e.StatusCode);
                Assert.Equal(1, attempts);
            }
            finally
            {
                // The hook is static, so it is reset even when an assertion fails, to keep it from
                // counting other tests' sends.
                ManagementClientFactory.BeforeSendRequest = null;
            }
        }

        [Fact]
        public async Task ADeleteThatGetsNoResponseFails()
        {
            // The static retry options are saved so the finally block can restore them for later
            // tests.
            var retries = ManagementClientFactory.DefaultRetryOptions;
            ManagementClientFactory.DefaultRetryOptions = new RetryOptions();
            // With the server stopped, the delete gets no response. The client surfaces that as
            // InvalidOperationException.
            _server.Dispose();
            try
            {
                await Assert.ThrowsAsync<InvalidOperationException>(
                    () => _factory.CreateModelClient().Delete(ForModel(_server.Models[_project.Id][0])));
            }
            finally
            {
                ManagementClientFactory.DefaultRetryOptions = retries;
            }
        }

        public void Dispose()
        {
            // Also runs after a test that already disposed the server.
            _server.Dispose();
        }
    }
}
