using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;
using Unity;
using Unity.Lifetime;
using Unity.Injection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Cache;

namespace Autodesk.C4R.Client
{
    /// <summary>
    /// To be referenced from the App.Config file of any SDK app using any of C4R platform services.
    /// </summary>
    public class C4RClientApplication : IApplication
    {
        /// <summary>
        /// Custom application's name. This parameter defines our metadata for traceability purposes: If we
        /// find a bug on a service, we must be able to determine if it's relevant to a subset of consumers
        /// or if it seems general.
        /// </summary>
        public const string ContextTenantProperty = "context_tenant";

        /// <summary>
        /// Custom application's distribution name, or distribution method. This parameter also defines
        /// our metadata for traceability purposes: If we find a bug on a service, we must be able to
        /// determine if it's relevant to a subset of consumers or if it seems general.
        /// </summary>
        public const string ConsumerSourceProperty = "consumer_src";

        /// <summary>
        /// Initializes singleton instances for the services' clients. Called before any accesses to values
        /// contained in <see cref="ApplicationServices.Instance"/>.
        /// </summary>
        /// <param name="properties"> Parameter bag provided in the config.xml </param>
        public void Initialize(IDictionary<string, object> properties)
        {
            // Registrations go into the shared container that the extension methods resolve from.
            var container = ApplicationServices.Instance.Container;

            // The indexer throws when the key is absent; a present value that is not a string
            // becomes null and is handed to the guard.
            var contextTenant = properties[ContextTenantProperty] as String;
            Guard.IsNull(contextTenant, "Context Tenant Property");

            var consumerSource = properties[ConsumerSourceProperty] as String;
            Guard.IsNull(consumerSource, "Consumer Source Property");

            //Register the Analytics Client
            if (!container.IsRegistered<IWebServiceClientConfig>("AnalyticsClientConfig"))
            {
                // Each registration is skipped when the name already exists, so a host can
                // register its own config, credentials or signer beforehand and calling Initialize
                // twice adds nothing.
                container.RegisterType<IWebServiceClientConfig, WebServiceClientConfig>("AnalyticsClientConfig",
                                                                                                        new InjectionConstructor("Gateway"));
            }
            if (!container.IsRegistered<IWebServiceCredentials>("AnalyticsCredentials"))
            {
                // One credentials instance per container, shared by every resolution of this name.
                container.RegisterType<IWebServiceCredentials, NullCredentials>("AnalyticsCredentials",
                                                                                       new ContainerControlledLifetimeManager());
            }
            if (!container.IsRegistered<IWebServiceRequestSigner>("AnalyticsSigner"))
            {
                // A single signer instance per container.
                container.RegisterType<IWebServiceRequestSigner, OAuthRequestSigner>("AnalyticsSigner",
                                                                                      new ContainerControlledLifetimeManager());
            }
            // Registered as a singleton so every resolution returns the same client with one
            // session key.
            if (!container.IsRegistered<Analytics.IAnalyticsClient>("AnalyticsClient"))
            {
                // The named parameters tie this client to its own config, credentials and signer;
                // tenant and source are fixed values taken at initialization.
                container.RegisterType<Analytics.IAnalyticsClient, Analytics.AnalyticsClient>("AnalyticsClient",
                                                                                                    new ContainerControlledLifetimeManager(),
                                                                                                    new InjectionConstructor(new ResolvedParameter<IWebServiceClientConfig>("AnalyticsClientConfig"),
                                                                                                                                new ResolvedParameter<IWebServiceCredentials>("AnalyticsCredentials"),
                                                                                                                                new ResolvedParameter<IWebServiceRequestSigner>("AnalyticsSigner"),
                                                                                                                                contextTenant,
                                                                                                                                consumerSource));
            }

            //Register the Feature Flags Client
            if (!container.IsRegistered<IWebServiceClientConfig>("FeatureFlagsClientConfig"))
            {
                // Unlike the analytics config, this one also sets a client caching level for
                // feature flag queries.
                container.RegisterType<IWebServiceClientConfig, WebServiceClientConfig>("FeatureFlagsClientConfig",
                                                                                                        new InjectionConstructor("Gateway"),
                                                                                                        new InjectionProperty("ClientCachingLevel", RequestCacheLevel.Default));
            }
            // The trailing space is part of the registration name; the check, registration and
            // resolution below all use the same spelled string and must stay identical.
            if (!container.IsRegistered<IWebServiceCredentials>("FeatureFlagsCredentials "))
            {
                container.RegisterType<IWebServiceCredentials, NullCredentials>("FeatureFlagsCredentials ",
                                                                                       new ContainerControlledLifetimeManager());
            }
            // The same trailing space appears in the signer name at every use.
            if (!container.IsRegistered<IWebServiceRequestSigner>("FeatureFlagsSigner "))
            {
                container.RegisterType<IWebServiceRequestSigner, OAuthRequestSigner>("FeatureFlagsSigner ",
                                                                                      new ContainerControlledLifetimeManager());
            }
            if (!container.IsRegistered<FeatureFlags.IFeatureFlagsClient>("FeatureFlagsClient"))
            {
                // Shares the tenant and source values with the analytics client but has its own
                // credentials, signer and session.
                container.RegisterType<FeatureFlags.IFeatureFlagsClient, FeatureFlags.FeatureFlagsClient>("FeatureFlagsClient",
                                                                                                    new ContainerControlledLifetimeManager(),
                                                                                                    new InjectionConstructor(new ResolvedParameter<IWebServiceClientConfig>("FeatureFlagsClientConfig"),
                                                                                                                                new ResolvedParameter<IWebServiceCredentials>("FeatureFlagsCredentials "),
                                                                                                                                new ResolvedParameter<IWebServiceRequestSigner>("FeatureFlagsSigner "),
                                                                                                                                contextTenant,
                                                                                                                                consumerSource));
            }
        }
    }
}
