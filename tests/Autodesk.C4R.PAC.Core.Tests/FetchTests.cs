using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.C4R.PAC.Core.Polling.EventSources;
using Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource;
using Autodesk.C4R.SingleSignOn.Middleware;
using Autodesk.Dorvanex;
using Autodesk.Extensions;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using ModelServices;
using PubnubApi;
using Unity;
using Xunit;

namespace Autodesk.C4R.PAC.Core.Tests
{
    /// <summary>
    ///     The fetch paths against the model service's replacement (in process at the US model endpoint,
    ///     127.0.0.1:18631) and the gateway's (127.0.0.1:18632), the files served by the fileSystem storage.
    /// </summary>
    public partial class PacCoreTests
    {
        /// <summary>
        /// A run of JSON members, not a whole object: it starts with a member name and ends in a
        /// comma. It points US at the fileSystem storage, the model service at 18631/model and the
        /// gateway at 18632/gateway, the addresses StartFetching serves.
        /// </summary>
        private const string Cloud = "\"pubNubOrigin\": \"127.0.0.1\", \"dataStorageProviders\": { \"US\": \"fileSystem\" }, \"services\": { \"US\": {" +
            " \"model\": { \"scheme\": \"http\", \"host\": \"127.0.0.1\", \"port\": 18631, \"path\": \"/model\" }," +
            " \"gateway\": { \"scheme\": \"http\", \"host\": \"127.0.0.1\", \"port\": 18632, \"path\": \"/gateway\" } } }, ";
        /// <summary>
        /// Four episode ids that differ only in the last digit, so i = 3 gives
        /// e0000000-0000-0000-0000-000000000003; the format holds only for single-digit i.
        /// </summary>
        private static readonly string[] Episodes = Enumerable.Range(1, 4).Select(i => $"e0000000-0000-0000-0000-00000000000{i}").ToArray();

        private ModelDataService _models;
        private GatewayServer.Server _gateway;

        private IExecutionContext StartFetching()
        {
            var context = Start(cloudSettings: "{ \"MaxPollFrequencySecRandomBuffer\": 0, \"RevisionFetchLimit\": 128 }", cloud: Cloud);
            _models = new ModelDataService(Path.Combine(Folder, "model-service"));
            ProxyProvider.Instance.Serve<IModelService>(new Uri("http://127.0.0.1:18631/model"), _models);
            _gateway = new GatewayServer.Server(new Uri("http://127.0.0.1:18632/gateway/"));
            // The sub key and channel-0 are what the presence test's own Pubnub client uses to
            // reach the channel of Models[0].
            _gateway.SetChannelConfiguration("sub-key", "cipher-key", 60, 20);
            _gateway.SetChannel(Guid.Parse(Models[0]), "channel-0");
            context.Container.Resolve<ICacheManager>().Init();
            return context;
        }

        private void AddVersion(string model, string episode, string stream, string content, string urn = null) =>
            _models.AddVersion(Guid.Parse(model), Guid.Parse(episode), new Dictionary<string, string> { { stream, content } }, urn);

        private static string[] VersionNumbers(string model) =>
            File.ReadAllLines(Path.Combine(CacheRoot, model, model + ".ver")).Select(line => line.Split('|')[0]).ToArray();

        private static string Read(IPacService service, string model, string episode, string stream)
        {
            using (var content = service.GetStream(model, episode, stream))
            {
                // GetStream's null becomes null text, which the tests use to assert that a stream
                // was not fetched.
                return content == null ? null : new StreamReader(content).ReadToEnd();
            }
        }

        [Fact]
        public void A_touched_model_is_polled_and_its_new_versions_served_and_a_presence_event_makes_it_active_again()
        {
            var context = StartFetching();
            AddVersion(Models[0], Episodes[0], "s1.rws", "one");
            AddVersion(Models[0], Episodes[1], "s2.rws", "two");
            var polling = (PollingStrategy)context.CreatePollingStrategy();
            var service = context.Container.Resolve<IPacService>();
            service.SendActivity("Touch", $"{Models[0]}|{Project}|US");

            // Not yet subscribed to its channel: the statistics interval makes it active.
            polling.OnPollTimerElapsed(null, null);
            Assert.Equal(new[] { "1", "2" }, VersionNumbers(Models[0]));
            Assert.Equal("two", Read(service, Models[0], Episodes[1], "s2.rws"));

            // Waits up to 100 × 100 ms, 10 s in all, for the log line of the channel subscription;
            // once subscribed, the next poll is expected to leave version 3 unfetched.
            for (var i = 0; i < 100 && !_log.Messages.Contains($"Pubnub subscribed to {Models[0]} model"); i++)
            {
                Thread.Sleep(100);
            }
            AddVersion(Models[0], Episodes[2], "s3.rws", "three");
            polling.OnPollTimerElapsed(null, null);
            Assert.Null(Read(service, Models[0], Episodes[2], "s3.rws"));

            // A presence state on channel-0 is the event the test expects to make the model active
            // again, so the following poll fetches version 3.
            new Pubnub(new PNConfiguration(new UserId("host")) { SubscribeKey = "sub-key" }).SetPresenceState()
                .Channels(new[] { "channel-0" }).State(new Dictionary<string, object> { { "swc", false } }).Execute();
            polling.OnPollTimerElapsed(null, null);
            Assert.Equal("three", Read(service, Models[0], Episodes[2], "s3.rws"));
        }

        [Fact]
        public void A_poll_reads_at_most_the_fetch_limit_of_versions_after_the_cached_one_and_a_model_without_version_file_anew()
        {
            var context = StartFetching();
            // 130 versions without streams, two more than the RevisionFetchLimit of 128, all in
            // one episode.
            for (var i = 0; i < 130; i++)
            {
                _models.AddVersion(Guid.Parse(Models[0]), Guid.Parse(Episode), new Dictionary<string, string>());
            }
            AddVersion(Models[1], Episode, "s.rws", "new");
            var service = context.Container.Resolve<IPacService>();
            service.SendActivity("Touch", $"{Models[1]}|{Project}|US");
            // A stale stream file for Models[1], with no .ver file, is written before the cache
            // manager is initialised again; the test expects the model to be fetched anew and to
            // serve new, not stale.
            Directory.CreateDirectory(Path.GetDirectoryName(StreamFile(Models[1])));
            File.WriteAllText(StreamFile(Models[1]), "stale");
            context.Container.Resolve<ICacheManager>().Init();
            var polling = (PollingStrategy)context.CreatePollingStrategy();

            polling.ProcessModel(new ActivityInfo(Activity.Touch, $"{Models[0]}|{Project}|US"));
            // With the limit 128 and nothing cached, the first poll leaves 127 entries; the second
            // goes on from the cached one up to 130.
            Assert.Equal(127, VersionNumbers(Models[0]).Length);
            polling.ProcessModel(new ActivityInfo(Activity.Touch, $"{Models[0]}|{Project}|US"));
            Assert.Equal("130", VersionNumbers(Models[0]).Last());

            polling.ProcessModel(new ActivityInfo(Activity.Touch, $"{Models[1]}|{Project}|US"));
            Assert.Equal("new", Read(service, Models[1], Episode, "s.rws"));
        }

        [Fact]
        public void A_rollback_drops_the_obsolete_versions_and_an_unauthorised_or_deleted_models_folder_is_removed()
        {
            var context = StartFetching();
            foreach (var episode in Episodes.Take(3))
            {
                AddVersion(Models[0], episode, "s.rws", episode);
            }
            AddVersion(Models[1], Episodes[0], "s.rws", "bob's");
            // Models[1] is allowed only to bob; the test expects polling it to remove its folder
            // and to log its removal from the polling queue.
            _models.AllowOnly(Guid.Parse(Models[1]), "bob");
            var polling = (PollingStrategy)context.CreatePollingStrategy();
            var touches = Models.Take(2).Select(model => new ActivityInfo(Activity.Touch, $"{model}|{Project}|US")).ToList();
            touches.ForEach(touch => context.Container.Resolve<IPacService>().SendActivity("Touch", touch.ActivityContext));

            polling.ProcessModel(touches[0]);
            // Rolling back to 1 leaves versions 2 and 3 obsolete; the next poll is expected to
            // drop them from the .ver file.
            _models.Rollback(Guid.Parse(Models[0]), 1);
            polling.ProcessModel(touches[0]);
            Assert.Equal(new[] { "1" }, VersionNumbers(Models[0]));

            polling.ProcessModel(touches[1]);
            // Deleting Models[0] on the service makes its next poll remove the cache folder as
            // well.
            _models.Delete(Guid.Parse(Models[0]));
            polling.ProcessModel(touches[0]);
            Assert.Equal(new[] { false, false }, Models.Take(2).Select(m => Directory.Exists(Path.Combine(CacheRoot, m))));
            Assert.Contains($"Remove model {Models[1]} from Polling Queue", _log.Messages);
        }

        [Fact]
        public void A_controlled_link_is_fetched_at_the_tip_version_document_management_gives_and_not_without_one()
        {
            var context = StartFetching();
            for (var i = 0; i < 3; i++)
            {
                AddVersion(Models[0], Episodes[i], $"s{i + 1}.rws", $"v{i + 1}", $"urn:version:{i + 1}");
            }
            // With this tip set for forge-project and urn:version:1, the test expects versions up
            // to 2, urn:version:2, and not 3. The urn:version:7 of Models[1] has no tip, so no
            // .ver file is written for it.
            _gateway.SetTip("forge-project", "urn:version:1", "urn:version:2");
            var polling = (PollingStrategy)context.CreatePollingStrategy();

            polling.ProcessModel(new ActivityInfo(Activity.Touch, $"{Models[0]}|{Project}|US|urn:version:1|forge-project"));
            polling.ProcessModel(new ActivityInfo(Activity.Touch, $"{Models[1]}|{Project}|US|urn:version:7|forge-project"));

            Assert.Equal(new[] { "1", "2" }, VersionNumbers(Models[0]));
            Assert.Equal("v2", Read(context.Container.Resolve<IPacService>(), Models[0], Episodes[1], "s2.rws"));
            Assert.False(File.Exists(Path.Combine(CacheRoot, Models[1], Models[1] + ".ver")));
        }

        [Fact]
        public void Opening_a_model_fetches_its_versions_newest_first_until_the_host_has_the_rest_retrying_a_lost_connection()
        {
            var context = StartFetching();
            for (var i = 0; i < 4; i++)
            {
                AddVersion(Models[0], Episodes[i], $"s{i + 1}.rws", $"v{i + 1}");
            }
            // The next model-service call fails once; the strategy is expected to retry it and to
            // log Retry - Count: 1.
            _models.FailNext(1);
            var strategy = context.CreateOndemandStrategy(Project, Models[0], "1", "0", Episodes[0], Guid.Empty.ToString(), "UpdateEpisodes", "US", Maybe.Empty<string>());
            var service = context.Container.Resolve<IPacService>();

            Assert.Null(Read(service, Models[0], Episodes[2], "s3.rws"));
            strategy.Execute();

            // Versions 2 to 4 are expected in the .ver file, yet only the streams of 3 and 4 are
            // stored, so version 2's s2.rws reads as null.
            Assert.Equal(new[] { "2", "3", "4" }, VersionNumbers(Models[0]));
            Assert.Equal(new[] { null, "v3", "v4" }, Enumerable.Range(1, 3).Select(i => Read(service, Models[0], Episodes[i], $"s{i + 1}.rws")));
            Assert.Contains(_log.Messages, m => m.StartsWith("Retry - Count: 1"));
        }

        [Fact]
        public void Gateway_requests_carry_the_signers_headers()
        {
            var context = StartFetching();
            var client = context.Container.Resolve<IPubnubNotificationClient>();

            Assert.True(client.Initialize(_ => { }));
            Assert.True(client.Subscribe(new ActivityModelInfo(Guid.Parse(Project), Guid.Parse(Models[0]), string.Empty, "US")));

            // The last request's pubnub uuid picks out this client's requests from the others the
            // gateway recorded; two are expected.
            var uuid = _gateway.Requests.Last().Headers["x-ads-ctx-pubnub-uuid"];
            var requests = _gateway.Requests.Where(r => r.Headers["x-ads-ctx-pubnub-uuid"] == uuid).ToList();
            Assert.Equal(2, requests.Count);
            // One tuple per request compares all five header checks at once: the Authorization
            // SettingsSSOMiddleware gives, the id token id-ann, the consumer source, a tenant
            // starting with PAC- and a correlation id that parses as a GUID.
            Assert.All(requests, r => Assert.Equal(
                (new SettingsSSOMiddleware().GetAuthorizationHeader(string.Empty, 0, null), "id-ann", "PAC, INotificationClient", true, true),
                (r.Headers["Authorization"], r.Headers["x-ads-id-token"], r.Headers["x-ads-consumer-source"],
                 r.Headers["x-ads-context-tenant"].StartsWith("PAC-"), Guid.TryParse(r.Headers["x-ads-correlation-id"], out _))));
            Assert.Single(requests.Select(r => r.Headers["x-ads-context-session"]).Distinct());
            Assert.Equal(2, requests.Select(r => r.Headers["x-ads-request-id"]).Distinct().Count());
        }
    }
}
