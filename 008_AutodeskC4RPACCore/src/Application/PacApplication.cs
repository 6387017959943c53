/*
 * Builds the PAC service graph in an execution context's Unity container. Initialize reads the
 * FedRAMP flag from the supplied properties. It then runs a fixed series of private registration
 * steps covering Pubnub notification, settings and help, managers, fetchers and strategies, event
 * sources, caches, the file system, the WCF service and region-based client providers. Most
 * services get a container-controlled lifetime, so one instance is shared. Others are registered
 * without one and, under Unity's default, are built anew on each resolve. The constants are the
 * registration names and property key that callers use to pick an implementation.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO.Abstractions;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Net;
using Autodesk.C4R.PAC.Core.FilesystemUtils;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using Autodesk.C4R.PAC.Core.Polling;
using Autodesk.C4R.PAC.Core.Polling.EventSources;
using Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource;
using Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource;
using Autodesk.C4R.PAC.Core.ResourceDownload;
using Autodesk.C4R.PAC.Core.Settings;
using Unity;
using Unity.Lifetime;
using Unity.Injection;
using System.Runtime.Caching;
using Autodesk.Extensions.Mocking;
using Autodesk.Extensions.Mocking.Internal;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Autodesk.C4R.PAC.Core.GatewayClient;
using Autodesk.Gateway.Client.Forge;
using Autodesk.Gateway.Client.Notification;

namespace Autodesk.C4R.PAC.Core.Application
{
    /// <summary>
    /// PERM Application implementation.
    /// </summary>
    public class PacApplication : IApplication
    {
        /// <summary>
        /// Names that select which IPacStrategy registration is resolved. The Extensions helpers
        /// pass them when creating strategies.
        /// </summary>
        public const string OndemandStrategyName = "Ondemand";
        public const string PollingStrategyName = "Polling";
        /// <summary>
        /// Names of the signer and credentials registrations. Only resolves that ask for these
        /// names receive those implementations.
        /// </summary>
        public const string GatewaySigner = "GatewaySigner";
        public const string GatewayCredentials = "GatewayCredentials";
        /// <summary>
        /// Key that Initialize looks up in the properties dictionary.
        /// </summary>
        public const string IsFedRampEnvironment = "IsFedRampEnvironment";
        public const string AppSettingsManagerName = "SettingsManager";

        /// <summary>
        /// Initializes in the root execution context.
        /// </summary>
        public void Initialize(IDictionary<string, object> properties)
        {
            // Registers into the application-wide context taken from ApplicationServices.Context.
            Initialize(ApplicationServices.Context, properties);
        }

        /// <summary>
        /// Registering only records mappings, and RegisterType builds nothing until a resolve. A
        /// step may therefore register a type whose dependencies come from a later step.
        /// </summary>
        public void Initialize(IExecutionContext context, IDictionary<string, object> properties)
        {
            // The key must be present and hold a bool. A missing key throws KeyNotFoundException,
            // a null value throws NullReferenceException on the unbox, and any other type throws
            // InvalidCastException.
            var isFedRampEnvironment = (bool)properties[IsFedRampEnvironment];
            InitializePubnubNotificationClient(context, isFedRampEnvironment);

            RegisterSettingsAndHelp(context);

            RegisterManagers(context);

            RegisterStrategiesAndFetchers(context);

            RegisterActiveModelsProvider(context);

            RegisterModelActivityEventSources(context);

            RegisterSignedUriCaching(context);

            RegisterFileSystemMonitoring(context);

            RegisterPacService(context);

            RegisterModelServiceClientProvider(context);

            RegisterGatewayServiceClientProvider(context);

            RegisterMemoryCache(context);

            RegisterRandom(context);
        }

        private void RegisterSettingsAndHelp(IExecutionContext context)
        {
            // Registers this context as an instance, so types that take IExecutionContext receive
            // this same one.
            context.Container.RegisterInstance(context);
            // The cloud configuration is read from the file on disk, before the settings read it.
            context.Container.RegisterFactory<ICloudConfigClient>(c =>
            {
                // Because of the singleton lifetime, Init runs only on the first resolve, and it
                // is called with no client-settings Uri. The interface requires Init before its
                // other members are used.
                var cloudConfigClient = new CloudConfigClient();
                cloudConfigClient.Init(null);
                return cloudConfigClient;
            }, new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IPacAuth, PacAuth>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<ISettingsManager, SettingsManager>(AppSettingsManagerName, new ContainerControlledLifetimeManager());
            // The unnamed ISettingsManager delegates to the named singleton, so resolving with or
            // without AppSettingsManagerName yields the same instance.
            context.Container.RegisterFactory<ISettingsManager>(c => c.Resolve<ISettingsManager>(AppSettingsManagerName));
            context.Container.RegisterType<IRegistryAccessWrapper, RegistryAccessWrapper>();
            context.Container.RegisterType<IInstalledRevitDetector, InstalledRevitRegistryDetector>();
            // Evaluated on every resolve, so objects built after a UI culture change see the new
            // culture.
            context.Container.RegisterFactory<CultureInfo>(c => CultureInfo.CurrentUICulture);
            context.Container.RegisterType<IHelpLinksProvider, HelpLinksProvider>(new ContainerControlledLifetimeManager());
        }

        private void RegisterRandom(IExecutionContext context)
        {
            // One MockableRandom is shared by all consumers of IRandom.
            context.Container.RegisterType<IRandom, MockableRandom>(new ContainerControlledLifetimeManager());
        }

        private void RegisterMemoryCache(IExecutionContext context)
        {
            context.Container.RegisterType<IMemoryCacheFactory, MemoryCacheFactory>(new ContainerControlledLifetimeManager());
        }

        private void RegisterModelServiceClientProvider(IExecutionContext context)
        {
            // A single provider serves all regions, since the region is passed per call when a
            // proxy is built.
            context.Container.RegisterType<IModelServiceClientProvider, ModelServiceClientProvider>(
                new ContainerControlledLifetimeManager());
        }

        private void RegisterGatewayServiceClientProvider(IExecutionContext context)
        {
            // InjectionConstructor pins the constructor that takes the cloud config client and
            // auth. Both are resolved from the container, so the shared CloudConfigClient and
            // PacAuth singletons are reused. If that constructor signature changes, the resolve
            // fails.
            context.Container.RegisterType<IGatewayClientProvider<IForgeDmClient>, ForgeDmClientProvider>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<ICloudConfigClient>(), 
                    new ResolvedParameter<IPacAuth>()));

            // Uses the same constructor selection for the notification client provider.
            context.Container.RegisterType<IGatewayClientProvider<INotificationClient>, NotificationClientProvider>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<ICloudConfigClient>(),
                    new ResolvedParameter<IPacAuth>()));
        }

        private void RegisterPacService(IExecutionContext context)
        {
            // Has no lifetime manager, so each resolve creates a new PacService.
            context.Container.RegisterType<IPacService, PacService>();
        }


        private void RegisterFileSystemMonitoring(IExecutionContext context)
        {
            // The IFileSystem wrapper and the filesystem helpers are singletons. The monitor
            // returned by GetFilesystemEventsMonitor is therefore always the same instance.
            context.Container.RegisterType<IFileSystem, FileSystem>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IFilesystemEventsMonitor, FilesystemEventsMonitor>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IDiskCacheSpaceCalculator, DiskCacheSpaceCalculator>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IDataStorageProvider, DataStorageProvider>(new ContainerControlledLifetimeManager());
        }

        private void RegisterSignedUriCaching(IExecutionContext context)
        {
            // Transient factory, so every resolve creates a new one.
            context.Container.RegisterType<ISignedUriCacheFactory, SignedUriCacheFactory>();
        }

        private void RegisterManagers(IExecutionContext context)
        {
            // All three managers are singletons, so breadcrumb, cache and activity state is shared
            // by every consumer.
            context.Container.RegisterType<IBreadCrumbManager, BreadCrumbManager>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<ICacheManager, PacCacheManager>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IActivityManager, ActivityManager>(new ContainerControlledLifetimeManager());
        }

        private void InitializePubnubNotificationClient(IExecutionContext context, bool isFedRampEnv)
        {
            context.Container.RegisterType<IWebServiceRequestSigner, SsoSigner>(GatewaySigner, new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IWebServiceCredentials, NullCredentials>(GatewayCredentials, new ContainerControlledLifetimeManager());
            // The flag is registered as a named bool instance under the literal name
            // "IsFedrampEnvironment". Consumers must ask for that exact name.
            context.Container.RegisterInstance(typeof(bool), "IsFedrampEnvironment", isFedRampEnv);
            // The proxy and notification client are transient. CreatePubnubProxyClient passes each
            // proxy its own configuration.
            context.Container.RegisterType<IPubnubProxy, PubnubProxy>();            
            context.Container.RegisterType<IPubnubNotificationClient, PubnubNotificationClient>();
            // A singleton, so the per-model statistics persist across transient event source
            // instances.
            context.Container.RegisterType<IPollingStatisticsAggregator, PollingStatisticsAggregator>(new ContainerControlledLifetimeManager());

        }

        private void RegisterStrategiesAndFetchers(IExecutionContext context)
        {
            context.Container.RegisterType<IOndemandFetcher, OndemandFetcher>();
            // Explicitly transient, so each on-demand request gets its own strategy. The polling
            // strategy below is one shared instance.
            context.Container.RegisterType<IPacStrategy, OndemandStrategy>(OndemandStrategyName, new TransientLifetimeManager());

            context.Container.RegisterType<IPollingFetcher, PollingFetcher>();
            context.Container.RegisterType<IPacStrategy, PollingStrategy>(PollingStrategyName, new ContainerControlledLifetimeManager());
        }

        private void RegisterActiveModelsProvider(IExecutionContext context)
        {
            // Registered without a lifetime manager, so each resolve creates a new provider.
            context.Container.RegisterType<IActiveModelsProvider, ActiveModelsProvider>();
        }

        private void RegisterModelActivityEventSources(IExecutionContext context)
        {
            // The three event sources are told apart only by name: "default", "pubnub" and
            // "statistic". There is no unnamed registration, so a resolve must give one of these
            // names.
            context.Container
                .RegisterType<IModelActivityEventSource, DefaultModelActivityEventSource>("default");
            context.Container
                .RegisterType<IModelActivityEventSource, PubnubModelActivityEventSource>("pubnub");
            context.Container
                .RegisterType<IModelActivityEventSource, AdjustableIntervalModelActivityEventSource>("statistic");
        }
    }
}
