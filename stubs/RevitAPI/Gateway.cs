// Stand-in for the CAD host's gateway bridge: the host forwards its feature-flag questions and
// analytics events to the one client an add-in registers.
using System.Collections.Generic;

namespace Autodesk.Revit.C4R
{
    public interface ISkyscraperClient
    {
        bool IsEnabled(string featureName, string namespaceName, string userId, bool defaultValue);
        void LogAnalyticsRequest(IDictionary<string, string> analyticsProperties);
    }

    public static class Skyscraper
    {
        private static ISkyscraperClient sClient;

        public static void RegisterClient(ISkyscraperClient client) { sClient = client; }

        public static void UnregisterClient() { sClient = null; }

        /// <summary>The registered client's answer; the default when none is registered.</summary>
        public static bool IsEnabled(string featureName, string namespaceName, string userId, bool defaultValue)
        {
            return sClient == null ? defaultValue : sClient.IsEnabled(featureName, namespaceName, userId, defaultValue);
        }

        /// <summary>Hands the event to the registered client; dropped when none is registered.</summary>
        public static void LogAnalyticsRequest(IDictionary<string, string> analyticsProperties)
        {
            sClient?.LogAnalyticsRequest(analyticsProperties);
        }
    }
}
