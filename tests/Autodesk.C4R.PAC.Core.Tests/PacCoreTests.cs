/*
 * Runs the cache core end to end through its container. Each test calls Start, which empties a
 * scratch folder, writes the cloud configuration file and an optional local config, then runs
 * PacApplication.Initialize on a new child context that holds a recording logger. Tests then work
 * the resolved service, cache manager and settings manager directly, or use LinkUi to pair two
 * event managers that play the UI and collect the core's replies. Assertions read the recorded log
 * messages, the cache folders on disk and the breadcrumb file the core writes. The constructor
 * forces the UI culture and Dispose puts it back after releasing the container.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.C4R.PAC.Core.FilesystemUtils;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.C4R.SingleSignOn.Middleware;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RevitAccelerator.UiInterop.Eventing;
using RevitAccelerator.UiInterop.Events.Core;
using RevitAccelerator.UiInterop.Events.UI;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Autodesk.C4R.PAC.Core.Tests
{
    /// <summary>
    ///     The core as the service host starts it: a child execution context holding the host's logger and sign-in,
    ///     initialized by <see cref="PacApplication"/>, over the folder and cloud configuration the App.config names.
    /// </summary>
    public partial class PacCoreTests : IDisposable
    {
        /// <summary>
        /// Activity contexts put the model id first and the project id second, and cached streams
        /// sit under a model folder and then this episode folder.
        /// </summary>
        private const string Project = "22222222-2222-2222-2222-222222222222";
        private const string Episode = "33333333-3333-3333-3333-333333333333";
        /// <summary>
        /// The order matters: each test opens these models in index order, so the first one is
        /// always the oldest when trimming starts.
        /// </summary>
        private static readonly string[] Models =
        {
            "a0000000-0000-0000-0000-000000000001", "b0000000-0000-0000-0000-000000000002", "c0000000-0000-0000-0000-000000000003"
        };

        /// <summary>
        /// Start deletes and recreates this folder, so each test begins with no breadcrumb, streams
        /// or config.json; the first test checks that the settings manager reports CacheRoot as its
        /// root.
        /// </summary>
        private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pac-tests");
        private static readonly string CacheRoot = Path.Combine(Folder, "PacCache");
        private static readonly string ConfigFile = Path.Combine(Folder, "config.json");

        /// <summary>
        /// The same log is registered on the child context and by name on the root container, so
        /// messages from either source can be asserted.
        /// </summary>
        private readonly RecordingLog _log = new RecordingLog();
        /// <summary>
        /// Captured before the constructor changes it, so Dispose can restore the runner's culture
        /// even after the help tests switch it again.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentUICulture;
        /// <summary>
        /// Start sets this, and a second Start in the same test replaces it, so only the last
        /// context's container is disposed.
        /// </summary>
        private IExecutionContext _context;

        public PacCoreTests()
        {
            // Help URLs and the asserted log text depend on the UI culture, so every test starts
            // from the same one.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            // Null-conditional because a test can fail before Start ever runs.
            _context?.Container.Dispose();
            _gateway?.Dispose();
            Thread.CurrentThread.CurrentUICulture = _culture;
        }

        /// <summary>
        /// cloudSettings becomes the settings object and help becomes the help object or JSON null.
        /// cloud is inserted raw at the start of the outer object, so a non-empty value must end
        /// with a comma. For example, Start() writes an outer object whose inner object has empty
        /// settings and null help.
        /// </summary>
        private IExecutionContext Start(string cloudSettings = "{}", string localSettings = null, string help = null, string cloud = "")
        {
            // Leftover streams, breadcrumb or config.json from an earlier test would change the
            // results, so the whole folder is removed first.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            Directory.CreateDirectory(Folder);
            // The cloud file sits beside Folder rather than inside it, so the delete above leaves
            // it in place and this call overwrites it.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pac-tests-cloud.json"),
                $"{{ {cloud}\"revitAccelerator\": {{ \"settings\": {cloudSettings}, \"help\": {help ?? "null"} }} }}");
            // When localSettings is null, no config.json exists when Initialize runs.
            if (localSettings != null)
            {
                File.WriteAllText(ConfigFile, localSettings);
            }

            _context = ApplicationServices.Context.CreateChildContext();
            _context.Container.RegisterInstance<ILog>(_log);
            // The root container outlives each test, so every Start registers the current test's
            // log again under this name.
            ApplicationServices.Instance.Container.RegisterInstance<ILog>("DorvanexDiagnostics", _log);
            // The SSO middleware is registered as one instance per container, and this happens
            // before Initialize runs.
            _context.Container.RegisterType<ISSOMiddleware, SettingsSSOMiddleware>(new ContainerControlledLifetimeManager());
            // Initialize reads this flag from the dictionary; the first test shows that leaving it
            // out throws KeyNotFoundException.
            new PacApplication().Initialize(_context, new Dictionary<string, object> { { PacApplication.IsFedRampEnvironment, false } });
            return _context;
        }

        /// <summary>
        /// Builds CacheRoot/model/Episode/stream; for example, StreamFile(Models[0]) ends in the
        /// first model's id, then the episode id, then s.rws.
        /// </summary>
        private static string StreamFile(string model, string stream = "s.rws") => Path.Combine(CacheRoot, model, Episode, stream);

        /// <summary>
        /// Gives the file the requested length through SetLength, so a test can describe sizes of
        /// hundreds of megabytes without writing any content itself.
        /// </summary>
        private static void WriteStream(string model, long length)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StreamFile(model)));
            using (var file = File.Create(StreamFile(model)))
            {
                file.SetLength(length);
            }
        }

        /// <summary>
        /// Parses activity.json as an array and keeps the text before the first '|' of each
        /// ActivityContext, which is the model id, in file order.
        /// </summary>
        private static List<string> BreadCrumbModels() =>
            JArray.Parse(File.ReadAllText(Path.Combine(CacheRoot, "activity.json"))).Select(a => ((string)a["ActivityContext"]).Split('|')[0]).ToList();

        [Fact]
        public void Initialize_fills_the_container_with_the_flag_and_throws_without_it()
        {
            var context = Start();

            Assert.IsType<PacService>(context.Container.Resolve<IPacService>());
            Assert.IsType<PollingStrategy>(context.CreatePollingStrategy());
            // The same polling strategy comes back on each call, not a new one.
            Assert.Same(context.CreatePollingStrategy(), context.CreatePollingStrategy());
            Assert.IsType<HelpLinksProvider>(context.GetHelpLinksProvider());
            Assert.Equal(CacheRoot, context.Container.Resolve<ISettingsManager>().RootCachePath);
            // The default and the named registration resolve to one shared settings manager.
            Assert.Same(context.Container.Resolve<ISettingsManager>(), context.Container.Resolve<ISettingsManager>(PacApplication.AppSettingsManagerName));

            // A fresh child context with an empty dictionary lacks the flag.
            Assert.Throws<KeyNotFoundException>(() =>
                new PacApplication().Initialize(ApplicationServices.Context.CreateChildContext(), new Dictionary<string, object>()));
        }

        [Fact]
        public void SendActivity_tells_the_strategies_and_records_the_model_and_ignores_a_blank_or_unknown_activity()
        {
            var context = Start();
            context.CreatePollingStrategy();
            var service = context.Container.Resolve<IPacService>();

            // A touched model with a region part is handed to the polling strategy.
            service.SendActivity("Touch", $"{Models[0]}|{Project}|EMEA");
            service.SendActivity("Jump", $"{Models[1]}|{Project}");
            service.SendActivity(" ", $"{Models[2]}|{Project}");

            // The log line reverses the order of the context: project first, then model.
            Assert.Contains($"Add model {Project}|{Models[0]} to Polling Strategy", _log.Messages);
            // Only the Touch is recorded; the unknown activity and the blank one add nothing to
            // the breadcrumb.
            Assert.Equal(new[] { Models[0] }, BreadCrumbModels());
            // The blank activity name produces this message.
            Assert.Contains("Unable to send activity.", _log.Messages);
        }

        [Fact]
        public void A_touched_controlled_link_is_polled_on_the_default_interval_only()
        {
            var context = Start();
            context.CreatePollingStrategy();

            // A context with a version and a project as its fourth and fifth parts makes the model
            // a controlled link.
            context.Container.Resolve<IPacService>().SendActivity("Touch", $"{Models[0]}|{Project}|US|urn:version:1|forge-project");

            Assert.Contains($"Model {Models[0]} is a controlled link and is checked for updates every default interval", _log.Messages);
        }

        [Fact]
        public void The_breadcrumb_keeps_each_model_once_newest_last_up_to_the_queue_depth()
        {
            // QueueDepth 2 limits the breadcrumb to two models.
            var context = Start(localSettings: "{ \"Settings\": { \"QueueDepth\": 2 } }");
            var service = context.Container.Resolve<IPacService>();

            service.SendActivity("OpenModel", $"{Models[0]}|{Project}");
            service.SendActivity("Touch", $"{Models[1]}|{Project}");
            service.SendActivity("BeginSync", $"{Models[2]}|{Project}");
            service.SendActivity("EndSync", $"{Models[0]}|{Project}");
            service.SendActivity("CloseModel", $"{Models[1]}|{Project}");
            service.GetStream(Models[1], Episode, "s.rws");

            // The expected [2, 0] shows three things: the repeat of model 0 moved it behind model
            // 2, the oldest entry was dropped to keep two, and neither the closing activity nor
            // the stream read put model 1 back.
            Assert.Equal(new[] { Models[2], Models[0] }, BreadCrumbModels());
        }

        [Fact]
        public void GetStream_returns_the_cached_file_of_model_episode_and_stream_and_null_on_a_miss()
        {
            var context = Start();
            var service = context.Container.Resolve<IPacService>();
            service.SendActivity("OpenModel", $"{Models[0]}|{Project}");
            Directory.CreateDirectory(Path.GetDirectoryName(StreamFile(Models[0])));
            File.WriteAllText(StreamFile(Models[0]), "stream data");
            // Init runs after the file is written, so the index includes it before GetStream looks
            // it up.
            context.Container.Resolve<ICacheManager>().Init();

            using (var stream = service.GetStream(Models[0], Episode, "s.rws"))
            {
                Assert.Equal("stream data", new StreamReader(stream).ReadToEnd());
            }
            // A missing stream name and an unknown episode both give null instead of throwing.
            Assert.Null(service.GetStream(Models[0], Episode, "t.rws"));
            Assert.Null(service.GetStream(Models[0], Guid.NewGuid().ToString(), "s.rws"));
        }

        [Fact]
        public void Init_primes_the_index_deletes_untracked_models_and_trimming_removes_the_oldest_models_first()
        {
            // Limit of 1 GB, which is 1024 MB, against three streams of 600 MB each, or 1800 MB.
            var context = Start(localSettings: "{ \"Settings\": { \"DiskCacheLimitGB\": 1 } }");
            var service = context.Container.Resolve<IPacService>();
            foreach (var model in Models)
            {
                service.SendActivity("OpenModel", $"{model}|{Project}");
                WriteStream(model, 600L << 20);
            }
            // A model folder with no activity behind it, which Init is expected to delete.
            var untracked = Guid.NewGuid().ToString();
            WriteStream(untracked, 1);
            var cacheManager = context.Container.Resolve<ICacheManager>();

            cacheManager.Init();
            Assert.False(Directory.Exists(Path.Combine(CacheRoot, untracked)));
            Assert.True(cacheManager.Contains(StreamFile(Models[0])));
            cacheManager.RecalculateCacheFolderSize(out var size, out var limit);
            // The reported size includes activity.json, so its length is subtracted before
            // comparing with the 1800 MB of streams.
            Assert.Equal(3 * (600L << 20), size - new FileInfo(Path.Combine(CacheRoot, "activity.json")).Length);
            // 1 GB is 1L << 30 bytes.
            Assert.Equal(1L << 30, limit);

            // Oldest first: removing model 0 alone leaves 1200 MB, still over 1024, so model 1
            // goes too and 600 MB remains.
            cacheManager.IntendTrimming();
            Assert.Equal(new[] { false, false, true }, Models.Select(m => Directory.Exists(Path.Combine(CacheRoot, m))));
            // Trimmed files are also dropped from the index.
            Assert.False(cacheManager.Contains(StreamFile(Models[0])));
        }

        [Fact]
        public void The_cache_limit_is_the_free_space_less_the_gap_when_that_is_smaller_than_the_setting()
        {
            // A setting of 1,000,000 GB is larger than any drive, so the limit comes from free
            // space.
            var context = Start(localSettings: "{ \"Settings\": { \"DiskCacheLimitGB\": 1000000 } }");
            var cacheManager = context.Container.Resolve<ICacheManager>();
            cacheManager.Init();

            cacheManager.RecalculateCacheFolderSize(out var size, out var limit);

            var drive = new DriveInfo(Path.GetPathRoot(Folder));
            // Free space plus what the cache already holds, less the reserved gap given as a
            // percentage of the drive's total size.
            var expected = drive.AvailableFreeSpace + size - drive.TotalSize * SettingConstants.DefaultUserDiskGapPercentage / 100;
            // A 256 MB margin allows for free space changing between the core's reading and this
            // one.
            Assert.InRange(limit, expected - (256L << 20), expected + (256L << 20));
        }

        [Fact]
        public void Setting_a_smaller_limit_trims_and_an_out_of_range_one_fails_each_with_its_reply()
        {
            // Cloud limit of 3 GB; two models then take 1280 MB each, 2560 MB in all.
            var context = Start(cloudSettings: "{ \"DiskCacheLimitGB\": 3 }");
            var service = context.Container.Resolve<IPacService>();
            foreach (var model in Models.Take(2))
            {
                service.SendActivity("OpenModel", $"{model}|{Project}");
                WriteStream(model, 1280L << 20);
            }
            // LinkUi runs Init, so the two streams are indexed before the limit changes.
            var (uiToCore, replies) = LinkUi(context);

            // A 2 GB (2048 MB) limit is below 2560 MB, so trimming removes the older model 0 and
            // leaves 1280 MB.
            uiToCore.Send(new SetDiskCacheLimitEvent { NewLimitInGB = 2 });
            // 0 and 1,000,000 fall outside the allowed range and are rejected with the
            // below-minimum and above-maximum results.
            uiToCore.Send(new SetDiskCacheLimitEvent { NewLimitInGB = 0 });
            uiToCore.Send(new SetDiskCacheLimitEvent { NewLimitInGB = 1000000 });

            Assert.Equal(new[] { false, true }, Models.Take(2).Select(m => Directory.Exists(Path.Combine(CacheRoot, m))));
            // The successful change sends an updated settings view first, ahead of its result
            // event.
            var view = Assert.IsType<PacCacheViewSettingsEvent>(replies[0]);
            Assert.Equal(2, view.DiskCacheLimitGB);
            Assert.Equal(1280L << 20, view.UsedSpaceBytes - new FileInfo(Path.Combine(CacheRoot, "activity.json")).Length);
            Assert.Equal(new[] { SetDiskCacheLimitUpdateResult.Success, SetDiskCacheLimitUpdateResult.TrimFactorBelowMin, SetDiskCacheLimitUpdateResult.TrimFactorAboveMax },
                replies.OfType<SetDiskCacheLimitUpdatedEvent>().Select(r => r.Result).ToArray());
            // The two rejected values leave the stored limit at 2.
            Assert.Equal(2, context.Container.Resolve<ISettingsManager>().DiskCacheLimitGB);
        }

        [Fact]
        public void The_default_limit_settings_view_and_help_urls_events_are_answered()
        {
            // Cloud gives 3 GB and the local file gives 2 GB, so the local value is in effect at
            // the start.
            var context = Start(cloudSettings: "{ \"DiskCacheLimitGB\": 3 }", localSettings: "{ \"Settings\": { \"DiskCacheLimitGB\": 2 } }",
                help: "{ \"endpoint\": \"http://127.0.0.1:18630/help/\" }");
            var (uiToCore, replies) = LinkUi(context);

            uiToCore.Send(new SetDefaultDiskCacheLimitEvent());
            uiToCore.Send(new ViewSettingsEvent());
            uiToCore.Send(new GetHelpItemUrlsEvent { ItemGuids = { "a1", "b2" } });

            var updated = replies.OfType<SetDiskCacheLimitUpdatedEvent>().Single();
            // Resetting to the default takes the cloud value of 3.
            Assert.Equal((3L, SetDiskCacheLimitUpdateResult.Success), (updated.NewLimitGB, updated.Result));
            var view = replies.OfType<PacCacheViewSettingsEvent>().Last();
            Assert.Equal((CacheRoot, 3, 3), (view.RootCachePath, view.DiskCacheLimitGB, view.DiskCacheLimitDefaultConfigGB));
            // The reply has one entry per requested guid, in the order the guids were given.
            Assert.Equal(new[] { "a1", "b2" }, replies.OfType<HelpItemUrlsFilledEvent>().Single().ItemUris.Keys);
        }

        [Fact]
        public void Help_links_are_built_from_the_cloud_endpoint_the_latest_installed_version_and_the_UI_culture()
        {
            var context = Start(help: "{ \"endpoint\": \"http://127.0.0.1:18630/help/\" }");
            // Registered after Initialize, yet the help link provider takes its installed versions
            // from these keys.
            context.Container.RegisterInstance<IRegistryAccessWrapper>(new InstalledKeys("{7346B4A0-2500-0510-0000-705C0D862004}",
                "{7346B4A0-2300-0510-0000-705C0D862004}", "{7346B4A0-2600-0510-0000-0000000000}"));
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");

            // The link joins the cloud endpoint, the newest installed version, the three-letter
            // code of the UI culture and the guid in upper case with a GUID- prefix, so "ab12"
            // becomes GUID-AB12.
            Assert.Equal("http://127.0.0.1:18630/help/view/RVT/2025/DEU?guid=GUID-AB12", context.GetHelpLinksProvider().GetHelpUri("ab12").ToString());
        }

        [Fact]
        public void Help_links_fall_back_to_the_default_endpoint_and_version_and_keep_the_region_of_chinese()
        {
            var context = Start();
            // With no keys and no help section, both the endpoint and the version fall back to
            // defaults, and the fallback is logged.
            context.Container.RegisterInstance<IRegistryAccessWrapper>(new InstalledKeys());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");

            // zh-TW keeps a region-specific language code instead of a general one for Chinese.
            Assert.Equal("https://help.example/view/RVT/2024/CHT?guid=GUID-AB12", context.GetHelpLinksProvider().GetHelpUri("ab12").ToString());
            Assert.Contains("Unable to obtain help endpoint No Help section in Revit config found. Use the default: https://help.example/.", _log.Messages);
        }

        [Fact]
        public void Settings_merge_defaults_cloud_and_local_clamped_to_their_ranges_and_a_new_limit_is_written_back()
        {
            var context = Start(
                cloudSettings: "{ \"QueueDepth\": 50, \"maxQueueDepth\": 40, \"queueDepth\": 7, \"TrimFrequencySec\": 99999, \"PollFrequencySec\": 45 }",
                localSettings: "{ \"Settings\": { \"PollFrequencySec\": 10, \"CacheItemTTLHours\": 48, \"DiskCacheLimitGB\": 2 } }");
            var settings = context.Container.Resolve<ISettingsManager>();

            // The 30 for PollFrequencySec is neither the cloud's 45 nor the local 10.
            // CacheItemTTLHours and DiskCacheLimitGB come from the local file, RevisionFetchLimit
            // uses its default, and the default cloud limit is 5 because the cloud gives none.
            Assert.Equal((40, 3600, 30, 48, 256, 2, 5),
                (settings.QueueDepth, settings.TrimFrequencySec, settings.PollFrequencySec, settings.CacheItemTTLHours,
                 settings.RevisionFetchLimit, settings.DiskCacheLimitGB, settings.DiskCacheLimitDefaultCloudConfigGB));

            // The new limit is written to config.json, and the other local values stay as written;
            // PollFrequencySec is still 10 there.
            settings.SetDiskCacheSizeLimitGB(3);
            var written = JObject.Parse(File.ReadAllText(ConfigFile))["Settings"];
            Assert.Equal((3, 10), ((int)written["DiskCacheLimitGB"], (int)written["PollFrequencySec"]));
        }

        [Fact]
        public void An_unreadable_config_file_is_written_anew_and_an_invalid_flag_is_read_and_written_as_false()
        {
            var context = Start(cloudSettings: "{ \"DiskCacheLimitGB\": 4 }", localSettings: "not json");
            var settings = context.Container.Resolve<ISettingsManager>();

            // Since "not json" cannot be read, the file is rewritten using the cloud limit of 4.
            Assert.Equal(4, (int)JObject.Parse(File.ReadAllText(ConfigFile))["Settings"]["DiskCacheLimitGB"]);

            File.WriteAllText(ConfigFile, "{ \"Settings\": { \"IsUseAvailableDiskSpace\": \"maybe\" } }");
            settings = Start().Container.Resolve<ISettingsManager>();
            Assert.False(settings.IsUseAvailableDiskSpace);
            Assert.False((bool)JObject.Parse(File.ReadAllText(ConfigFile))["Settings"]["IsUseAvailableDiskSpace"]);
        }

        /// <summary>
        /// Two managers carry the two directions. One recording handler per reply type adds to a
        /// single list, so replies of different types stay in arrival order. The assertions come
        /// right after Send, so they expect each event to be handled before Send returns.
        /// </summary>
        private static (IPacEventManager uiToCore, List<PacEvent> replies) LinkUi(IExecutionContext context)
        {
            var uiToCore = new PacEventManager();
            var coreToUi = new PacEventManager();
            var replies = new List<PacEvent>();
            foreach (var type in new[] { typeof(PacCacheViewSettingsEvent), typeof(SetDiskCacheLimitUpdatedEvent), typeof(HelpItemUrlsFilledEvent) })
            {
                coreToUi.Register(new RecordingHandler(type, replies));
            }
            var cacheManager = context.Container.Resolve<ICacheManager>();
            // Init runs before the link is set up, so size and trimming work from an indexed
            // cache.
            cacheManager.Init();
            cacheManager.SetupCommunicationWithUI(uiToCore, coreToUi, context.GetHelpLinksProvider());
            return (uiToCore, replies);
        }

        /// <summary>
        ///     The UI's side of the link: keeps the events the core sends.
        /// </summary>
        private class RecordingHandler : IPacEventHandler
        {
            /// <summary>
            /// Shared with the other handlers made by LinkUi.
            /// </summary>
            private readonly List<PacEvent> _events;

            public RecordingHandler(Type type, List<PacEvent> events)
            {
                PacEventType = type;
                _events = events;
            }

            /// <summary>
            /// The event type this handler receives; LinkUi makes one handler for each reply type.
            /// </summary>
            public Type PacEventType { get; }

            public void HandlePacEvent(PacEvent evnt) => _events.Add(evnt);
        }

        /// <summary>
        ///     The machine's uninstall keys (Mono's registry lowers their case, so the tests give them).
        /// </summary>
        private class InstalledKeys : IRegistryAccessWrapper
        {
            private readonly string[] _keys;

            public InstalledKeys(params string[] keys)
            {
                _keys = keys;
            }

            /// <summary>
            /// Returns the same keys whatever the hive, view or key name.
            /// </summary>
            public string[] GetSubKeyNames(RegistryHive hKey, RegistryView view, string keyName) => _keys;
        }
    }
}
