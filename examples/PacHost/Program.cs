using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using Autodesk.C4R.PAC.Core;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.C4R.SingleSignOn.Middleware;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Extensions;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using ModelServices;
using PubnubApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RevitAccelerator.UiInterop.Eventing;
using RevitAccelerator.UiInterop.Events.Core;
using RevitAccelerator.UiInterop.Events.UI;
using Unity;
using Unity.Lifetime;

namespace PacHost
{
    /// <summary>
    ///     The service host's part for the cache service core: creates the execution context, registers what the host
    ///     owns (the logger, also of the framework's diagnostics, and the sign-in), initializes the core, its cache and the link to the UI, starts the polling
    ///     strategy and hosts the service in process. It then answers one call a line from its input:
    ///     <c>activity ACTIVITY CONTEXT</c>, <c>stream MODEL EPISODE STREAM</c> (the host's calls), <c>limit GB</c>,
    ///     <c>default-limit</c>, <c>settings</c>, <c>help ID...</c> (the UI's events). The cloud's services are
    ///     replacements started where the cloud configuration's US endpoints point: the model service (in process) and
    ///     the gateway; the lines of the file appSettings <c>PacServicesFile</c> names, then of the input, store in them
    ///     <c>version MODEL EPISODE STREAM CONTENT [URN]</c>, <c>allow MODEL USER</c>, <c>rollback MODEL VERSION</c>,
    ///     <c>delete MODEL</c>, <c>fail CALLS</c>, <c>channel MODEL CHANNEL</c>, <c>tip PROJECT VERSIONURN TIPURN</c>. The
    ///     input also drives the fetches: <c>presence CHANNEL</c> (the host's sync with central completed),
    ///     <c>wait SECONDS</c> (for the polling timer), <c>poll CONTEXT</c> (what a poll does for an active model),
    ///     <c>open PROJECT MODEL VERSION EPISODE</c> (the host opens a model: on-demand fetch, in the background while the
    ///     next lines are read). At the end it prints the
    ///     requests the gateway received.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var context = ApplicationServices.Context.CreateChildContext();
            var log = new ConsoleLog();
            context.Container.RegisterInstance<ILog>(log);
            ApplicationServices.Instance.Container.RegisterInstance<ILog>("DorvanexDiagnostics", log);
            context.Container.RegisterType<ISSOMiddleware, SettingsSSOMiddleware>(new ContainerControlledLifetimeManager());
            new PacApplication().Initialize(context, new Dictionary<string, object> { { PacApplication.IsFedRampEnvironment, false } });
            var cloud = context.Container.Resolve<ICloudConfigClient>();
            var modelEndpoint = cloud.GetModelServiceEndpoint(PacUtils.DefaultRegion);
            var gatewayEndpoint = cloud.GetGatewayServiceEndpoint(PacUtils.DefaultRegion);
            var models = new ModelDataService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model-service"));
            ProxyProvider.Instance.Serve<IModelService>(new UriStringBuilder(modelEndpoint.Scheme, modelEndpoint.Host, modelEndpoint.Port, modelEndpoint.Path).ToUri(), models);
            var gateway = new GatewayServer.Server(new UriStringBuilder(gatewayEndpoint.Scheme, gatewayEndpoint.Host, gatewayEndpoint.Port, gatewayEndpoint.Path).ToUri());
            gateway.SetChannelConfiguration("pac-host", "pac-host", 60, 20);

            var settings = context.Container.Resolve<ISettingsManager>();
            var cacheManager = context.Container.Resolve<ICacheManager>();
            cacheManager.Init();
            var uiToCore = new PacEventManager();
            var coreToUi = new PacEventManager();
            foreach (var type in new[] { typeof(PacCacheViewSettingsEvent), typeof(SetDiskCacheLimitUpdatedEvent), typeof(HelpItemUrlsFilledEvent) })
            {
                coreToUi.Register(new PrintingHandler(type));
            }
            cacheManager.SetupCommunicationWithUI(uiToCore, coreToUi, context.GetHelpLinksProvider());
            var polling = context.CreatePollingStrategy();
            polling.Execute();
            var service = context.Container.Resolve<IPacService>();
            Console.WriteLine($"Cache root {settings.RootCachePath}, limit {settings.DiskCacheLimitGB} GB, queue depth {settings.QueueDepth}");

            var fetcher = context.Container.Resolve<IPollingFetcher>();
            var seeded = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["PacServicesFile"]));
            string line;
            var lines = seeded.GetEnumerator();
            while ((line = lines.MoveNext() ? (string)lines.Current : Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words.FirstOrDefault())
                {
                    case "activity":
                        service.SendActivity(words.ElementAtOrDefault(1), words.ElementAtOrDefault(2));
                        break;
                    case "stream":
                        using (var stream = service.GetStream(words[1], words[2], words[3]))
                        {
                            Console.WriteLine(stream == null
                                ? $"stream {words[3]}: not cached"
                                : $"stream {words[3]}: {new StreamReader(stream).ReadToEnd()}");
                        }
                        break;
                    case "limit":
                        uiToCore.Send(new SetDiskCacheLimitEvent { NewLimitInGB = long.Parse(words[1]) });
                        break;
                    case "default-limit":
                        uiToCore.Send(new SetDefaultDiskCacheLimitEvent());
                        break;
                    case "settings":
                        uiToCore.Send(new ViewSettingsEvent());
                        break;
                    case "help":
                        uiToCore.Send(new GetHelpItemUrlsEvent { ItemGuids = words.Skip(1).ToList() });
                        break;
                    case "version":
                        models.AddVersion(Guid.Parse(words[1]), Guid.Parse(words[2]), new Dictionary<string, string> { { words[3], words[4] } }, words.ElementAtOrDefault(5));
                        break;
                    case "allow":
                        models.AllowOnly(Guid.Parse(words[1]), words[2]);
                        break;
                    case "rollback":
                        models.Rollback(Guid.Parse(words[1]), int.Parse(words[2]));
                        break;
                    case "delete":
                        models.Delete(Guid.Parse(words[1]));
                        break;
                    case "fail":
                        models.FailNext(int.Parse(words[1]));
                        break;
                    case "channel":
                        gateway.SetChannel(Guid.Parse(words[1]), words[2]);
                        break;
                    case "tip":
                        gateway.SetTip(words[1], words[2], words[3]);
                        break;
                    case "presence":
                        new Pubnub(new PNConfiguration(new UserId("host")) { SubscribeKey = "pac-host" }).SetPresenceState()
                            .Channels(new[] { words[1] }).State(new Dictionary<string, object> { { "swc", false } }).Execute();
                        break;
                    case "wait":
                        Thread.Sleep(int.Parse(words[1]) * 1000);
                        break;
                    case "poll":
                        var model = new ActivityInfo(Activity.Touch, words[1]);
                        var folder = Path.Combine(settings.RootCachePath, model.ModelGuidAsString);
                        Directory.CreateDirectory(folder);
                        var fetched = fetcher.FetchStreams(new CacheModelMetadata(folder, model.ProjectGuidAsString, model.ModelGuidAsString, model.Region,
                            folder, model.ControlledLinkInformation, new FileSystem()));
                        Console.WriteLine($"poll {model.ModelGuidAsString}: {(fetched ? "new versions" : "no new versions")}");
                        break;
                    case "open":
                        var ondemand = context.CreateOndemandStrategy(words[1], words[2], words[3], "0", words[4], Guid.Empty.ToString(), "UpdateEpisodes",
                            PacUtils.DefaultRegion, Maybe.Empty<string>());
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            ondemand.Execute();
                            ondemand.Dispose();
                        });
                        break;
                }
            }

            foreach (var request in gateway.Requests)
            {
                Console.WriteLine($"gateway <- {request.Method} {request.Url.PathAndQuery} " + string.Join(", ", request.Headers.AllKeys
                    .Where(key => key.StartsWith("x-ads-") || key == "Authorization").Select(key => $"{key}: {request.Headers[key]}")));
            }
            gateway.Dispose();
            polling.Dispose();
            return 0;
        }

        /// <summary>
        ///     The UI's side of the link: prints each event the core sends.
        /// </summary>
        private class PrintingHandler : IPacEventHandler
        {
            public PrintingHandler(Type type)
            {
                PacEventType = type;
            }

            public Type PacEventType { get; }

            public void HandlePacEvent(PacEvent evnt)
            {
                Console.WriteLine($"UI <- {evnt.GetType().Name} {JsonConvert.SerializeObject(evnt, new StringEnumConverter())}");
            }
        }

        /// <summary>
        ///     The host's logger: writes the core's messages to the console.
        /// </summary>
        private class ConsoleLog : NullLog, ILog
        {
            public new void Debug(object message) => Console.WriteLine($"[debug] {message}");
            public new void Info(object message) => Console.WriteLine($"[info] {message}");
            public new void Warn(object message) => Console.WriteLine($"[warn] {message}");
            public new void Warn(object message, Exception exception) => Console.WriteLine($"[warn] {message} {exception.Message}");
            public new void Error(object message) => Console.WriteLine($"[error] {message}");
            public new void Error(object message, Exception exception) => Console.WriteLine($"[error] {message} {exception.Message}");
        }
    }
}
