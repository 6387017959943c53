using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;
using Unity;
using System.Net.Cache;

namespace Autodesk.C4R.Client
{
    /// <summary>
    /// Static service that contains the singleton instances of all C4R Services' clients. The client instances
    /// are created and configured at C4RClientApplication's Initialization.
    /// </summary>
    public static class ApplicationServiceExtensions
    {
        /// <summary>
        /// Get Client for service that collects analytics log items.
        /// </summary>
        public static Analytics.IAnalyticsClient GetAnalyticsClient(this ApplicationServices appServices)
        {
            // The name must match the registration in C4RClientApplication.Initialize; resolving
            // before Initialize has run fails.
            return appServices.Container.Resolve<Analytics.IAnalyticsClient>("AnalyticsClient");
        }

        /// <summary>
        /// Get Client for service that allows you to enable/disable specific features on your application.
        /// </summary>
        public static FeatureFlags.IFeatureFlagsClient GetFeatureFlagsClient(this ApplicationServices appServices)
        {
            // Same name-based lookup; a singleton, so every caller shares one client and its
            // session key.
            return appServices.Container.Resolve<FeatureFlags.IFeatureFlagsClient>("FeatureFlagsClient");
        }
    }
}
