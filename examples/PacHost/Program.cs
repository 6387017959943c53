using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.C4R.PAC.Core;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.C4R.SingleSignOn.Middleware;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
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
    ///     <c>default-limit</c>, <c>settings</c>, <c>help ID...</c> (the UI's events).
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

            string line;
            while ((line = Console.ReadLine()) != null)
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
                }
            }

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
