/*
 * Static extension methods on IExecutionContext that resolve PAC services from its Unity
 * container, using the registrations made by PacApplication.Initialize, which must have run first.
 * Strategies are picked by the names PacApplication defines. The polling strategy has a
 * container-controlled lifetime, so every call returns the same instance, while each on-demand
 * call builds a new fetcher and strategy from per-model parameter overrides. The filesystem
 * monitor lookup turns any resolution failure into null, so callers must handle a missing monitor.
 */
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Net;
using Autodesk.C4R.PAC.Core.FilesystemUtils;
using Autodesk.C4R.PAC.Core.GatewayClient;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using Autodesk.C4R.PAC.Core.Polling;
using Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource;
using Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource;
using Autodesk.C4R.PAC.Core.ResourceDownload;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.Extensions;
using Autodesk.Gateway.Client.Forge;
using Autodesk.Gateway.Client.Notification;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Autodesk.RevitServer.Storage;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using PubnubApi;
using RevitAccelerator.UiInterop.Eventing;
using System.ServiceModel;

namespace Autodesk.C4R.PAC.Core.Application
{
    /// <summary>
    /// Various extenstion methods to facilitate container interactions, creation of strategies, etc.
    /// </summary>
    public static class Extensions
    {
        public static IPacStrategy CreatePollingStrategy(this IExecutionContext context)
        {
            // Guards against a null context before the container is read.
            Check.IsNotNull(context, "context");

            return context.Container.Resolve<IPacStrategy>(PacApplication.PollingStrategyName);
        }

        /// <summary>
        /// Returns the HelpLinksProvider singleton, so every caller shares one provider.
        /// </summary>
        public static IHelpLinksProvider GetHelpLinksProvider(this IExecutionContext context)
        {
            Check.IsNotNull(context, "context");
            return context.Container.Resolve<IHelpLinksProvider>();
        }

        public static IFilesystemEventsMonitor GetFilesystemEventsMonitor(this IExecutionContext context)
        {
            // The null check sits inside the try, so a null context also yields null here rather
            // than an exception.
            try
            {
                Check.IsNotNull(context, "context");
                return context.Container.Resolve<IFilesystemEventsMonitor>();
            }
            catch
            {
                return null; // in case Memontum starts as a stand-alone service and the FilesystemEventsMonitor is not needed
            }
        }

        /// <summary>
        /// Each call produces a separate strategy because both the fetcher and the on-demand
        /// strategy are registered without a shared lifetime.
        /// </summary>
        public static IPacStrategy CreateOndemandStrategy(this IExecutionContext context,
                                                          string projectGuid,
                                                          string modelGuid,
                                                          string majorVersion,
                                                          string minorVersion,
                                                          string episodeGuid,
                                                          string clientModelGuid,
                                                          string readOption,
                                                          string region,
                                                          Maybe<string> versionUrn)
        {
            // OnType limits these overrides to constructing OndemandFetcher, and each key must
            // match one of its constructor parameter names. versionUrn is passed as the
            // Maybe<string> itself.
            var fetcher = context.Container.Resolve<IOndemandFetcher>(
                new ParameterOverrides
                    {
                        {"projectGuid", projectGuid},
                        {"modelGuid", modelGuid},
                        {"majorVersion", majorVersion},
                        {"minorVersion", minorVersion},
                        {"episodeGuid", episodeGuid},
                        {"clientModelGuid", clientModelGuid},
                        {"readOption", readOption},
                        {"region", region},
                        {"versionUrn", versionUrn},
                    }.OnType<OndemandFetcher>());

            // The fetcher built above is handed in through the strategy's ondemandFetcher
            // constructor parameter, so each strategy owns its own fetcher.
            return context.Container.Resolve<IPacStrategy>(PacApplication.OndemandStrategyName,
                new ParameterOverride("ondemandFetcher", fetcher));
        }

        /// <summary>
        /// PubnubProxy is registered without a lifetime manager, so each call yields a new proxy
        /// built with the given configuration as its pubnubConfig argument.
        /// </summary>
        public static IPubnubProxy CreatePubnubProxyClient(this IExecutionContext context, PNConfiguration pNConfig)
        {
            return context.Container.Resolve<IPubnubProxy>(
                new ParameterOverride("pubnubConfig", pNConfig));
        }
    }
}
