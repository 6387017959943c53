using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net.Http;
using System.Collections.Generic;

namespace Autodesk.C4R.Client.Analytics.Model
{
    /// <summary>
    /// Service request that tells the analytics service to queue this analytics log for collection.
    /// </summary>
    public class LogAnalyticsRequest : RestServiceRequest
    {
        /// <summary>
        /// A copy owned by the request; later changes to the source dictionary or log item do not
        /// reach the payload.
        /// </summary>
        public Dictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// Takes the item's complete property set; a null item throws before any copy is made.
        /// </summary>
        public LogAnalyticsRequest(LogItem item)
        {
            Properties = new Dictionary<string, object>(item.CompleteProperties);
        }

        /// <summary>
        /// Copies the given dictionary; a null argument makes the Dictionary constructor throw.
        /// </summary>
        public LogAnalyticsRequest(Dictionary<string, object> properties)
        {
            Properties = new Dictionary<string, object>(properties);
        }
    }
}
