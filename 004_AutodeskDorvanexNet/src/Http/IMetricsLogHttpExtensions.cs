using Autodesk.Dorvanex.Diagnostics;
using System.Net;
using System.Net.Http;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Extensions to <see cref="IMetricsLog"/> to make Http logging easy
    /// </summary>
    public static class IMetricsLogHttpExtensions
    {
        /// <summary>
        /// increments the error counter for serviceName / HttpMethod
        /// </summary>
        public static void CountError(this IMetricsLog item, string serviceName, HttpMethod method)
        {
            // Example: service "orders" with GET gives the counter "orders.GET.error".
            item.Count(string.Format("{0}.{1}.error", serviceName, method), 1);
        }

        /// <summary>
        /// Increments the request counter for serviceName / HttpMethod
        /// </summary>
        public static void CountRequest(this IMetricsLog item, string serviceName, HttpMethod method)
        {
            item.Count(string.Format("{0}.{1}.requests", serviceName, method), 1);
        }

        /// <summary>
        /// Counts the http status code.
        /// </summary>
        public static void CountStatusCode(this IMetricsLog item, string serviceName, HttpMethod method, HttpStatusCode statusCode)
        {
            // The status code is written by enum name, so 404 gives "orders.GET.sc_NotFound", not
            // the number.
            item.Count(string.Format("{0}.{1}.sc_{2}", serviceName, method, statusCode), 1);
        }

        /// <summary>
        /// Measures the duration in ms.
        /// </summary>
        public static void TimeDuration(this IMetricsLog item, string serviceName, HttpMethod method, long ms)
        {
            // The timer name ends in ".duration" and the value is taken as milliseconds.
            item.Timer(string.Format("{0}.{1}.duration", serviceName, method), ms);
        }

        /// <summary>
        /// Measures the duration in ms with status code.
        /// </summary>
        public static void TimeDuration(this IMetricsLog item, string serviceName, HttpMethod method, HttpStatusCode statusCode, long ms)
        {
            // Example: "orders", POST and 500 give "orders.POST.sc_InternalServerError.duration".
            item.Timer(string.Format("{0}.{1}.sc_{2}.duration", serviceName, method, statusCode), ms);
        }

        /// <summary>
        /// increments the error counter for serviceName / requestName
        /// </summary>
        public static void CountError(this IMetricsLog item, string serviceName, string requestName)
        {
            // Uses the same naming as the HttpMethod overloads, with a request name chosen by the
            // caller in place of the method.
            item.Count(string.Format("{0}.{1}.error", serviceName, requestName), 1);
        }

        /// <summary>
        /// Increments the request counter for serviceName / requestName
        /// </summary>
        public static void CountRequest(this IMetricsLog item, string serviceName, string requestName)
        {
            item.Count(string.Format("{0}.{1}.requests", serviceName, requestName), 1);
        }

        /// <summary>
        /// Counts the http status code.
        /// </summary>
        public static void CountStatusCode(this IMetricsLog item, string serviceName, string requestName, HttpStatusCode statusCode)
        {
            item.Count(string.Format("{0}.{1}.sc_{2}", serviceName, requestName, statusCode), 1);
        }

        /// <summary>
        /// Measures the duration in ms.
        /// </summary>
        public static void TimeDuration(this IMetricsLog item, string serviceName, string requestName, long ms)
        {
            item.Timer(string.Format("{0}.{1}.duration", serviceName, requestName), ms);
        }

        /// <summary>
        /// Measures the duration in ms with status code.
        /// </summary>
        public static void TimeDuration(this IMetricsLog item, string serviceName, string requestName, HttpStatusCode statusCode, long ms)
        {
            item.Timer(string.Format("{0}.{1}.sc_{2}.duration", serviceName, requestName, statusCode), ms);
        }
    }
}
