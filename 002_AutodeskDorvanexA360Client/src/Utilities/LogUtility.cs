using System;

namespace Autodesk.Dorvanex.A360Client.Utilities
{
    internal static class LogUtility
    {
        /// <summary>
        /// One log line for a failed request: source, method, request type, hub, request id and error.
        /// </summary>
        public static string RequestToString(ServiceRequest request, Exception exception, string source)
        {
            return string.Format("{0}: {1} {2} to hub {3} (request id {4}) failed: {5}",
                source, request?.Method, request?.GetType().Name, request?.Hub, request?.RequestId, exception?.Message);
        }
    }
}
