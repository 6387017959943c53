/*
 * Checks the versioning client made by VersioningClientFactory against a local ModelServiceHost on
 * the VersioningServicePort from App.config. Each test seeds project Tower with one model, Core,
 * and five history versions: even ones by bob, odd ones by ann, all stamped with the current time.
 * Every call passes Sign, which ignores its URL and number and returns a fixed bearer value.
 * History reads versions under given criteria and keeps just their numbers, so orders compare as
 * plain arrays.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Http;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Autodesk.RevitServer.Versioning.Client;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using ModelServices;
using Xunit;

namespace Autodesk.RevitServer.Versioning.Client.Tests
{
    /// <summary>
    ///     The versioning client, made by the factory as the project browser makes it, against the local versioning
    ///     service at the address the App.config's appSettings give.
    /// </summary>
    public class VersioningClientTests : IDisposable
    {
        private static readonly Func<string, int, string> Sign = (uri, action) => "Bearer test";
        /// <summary>
        /// Each instance binds a new server to the same configured port, so Dispose must free it
        /// before the next test.
        /// </summary>
        private readonly ModelServiceHost _server = new ModelServiceHost(int.Parse(ConfigurationManager.AppSettings["VersioningServicePort"]));
        private readonly IVersioningClient _client = new VersioningClientFactory().CreateVersioningClient();
        private readonly Guid _project = Guid.NewGuid();
        private readonly Guid _model = Guid.NewGuid();

        public VersioningClientTests()
        {
            _server.Projects.Add(new Project { Id = _project, Name = "Tower", Version = ProjectVersion.V7 });
            _server.Models[_project] = new[] { new Model { Id = _model, Name = "Core" } }.ToList();
            _server.Versions[_model] = Enumerable.Range(1, 5)
                .Select(v => new ModelHistoryItem { Version = v, User = v % 2 == 0 ? "bob" : "ann", Time = DateTime.UtcNow }).ToList();
        }

        private async Task<int[]> History(ModelHistoryQueryCriteria criteria) =>
            (await _client.GetModelVersionsAsync(_project, _model, criteria, Sign)).Result.Select(v => v.Version).ToArray();

        [Fact]
        public async Task ReadsTheHistoryOrderedAndPaged()
        {
            // Default criteria give the whole history, newest first.
            Assert.Equal(new[] { 5, 4, 3, 2, 1 }, await History(new ModelHistoryQueryCriteria()));
            // Sorting by user puts ann's 1, 3, 5 before bob's 2, 4. Skipping one and taking two
            // gives 3 and 5.
            var page = await _client.GetModelVersionsAsync(_project, _model, new ModelHistoryQueryCriteria(ModelHistoryOrder.UserAscending, 1, 2), Sign);
            Assert.Equal(new[] { 3, 5 }, page.Result.Select(v => v.Version));
            // First and latest describe the whole history, not just the page.
            Assert.Equal((1, 5), (page.FirstModelVersion, page.LatestModelVersion));
        }

        [Fact]
        public async Task RestoresAModelToAVersion()
        {
            (await _client.RestoreModelVerion(_project, _model, 4, Sign)).EnsureSuccessStatusCode();

            // Restoring to 4 removes 4 and 5, leaving 3, 2, 1.
            Assert.Equal(new[] { 3, 2, 1 }, await History(new ModelHistoryQueryCriteria()));
        }

        [Fact]
        public async Task PublishesTheLatestVersionAndReadsItsStatus()
        {
            // The latest of the five seeded versions is 5.
            var published = await _client.PublishModelLatestVersionAsync(_project, _model, Sign);
            Assert.Equal((_model, 5), (published.ModelGuid, published.Version));

            Assert.Equal(5, (await _client.GetSpecificPublishedModelVersionInfo(_project, _model, 5, Sign)).Version);
            // The result is keyed by model id.
            Assert.Equal(5, (await _client.GetAllPublicModelStatusAsync(_project, Sign))[_model].Version);
        }

        [Fact]
        public async Task AnUnpublishedVersionIsA404()
        {
            // The retry options are static, so they are saved here and restored in finally.
            var retries = VersioningClientFactory.DefaultRetryOptions;
            VersioningClientFactory.DefaultRetryOptions = new RetryOptions();
            try
            {
                var e = await Assert.ThrowsAsync<HttpRequestStatusException>(
                    () => _client.GetSpecificPublishedModelVersionInfo(_project, _model, 4, Sign));
                Assert.Equal(HttpStatusCode.NotFound, e.StatusCode);
            }
            finally
            {
                VersioningClientFactory.DefaultRetryOptions = retries;
            }
        }

        public void Dispose()
        {
            // Frees the configured port for the next test's server.
            _server.Dispose();
        }
    }
}
