using System.Collections.Generic;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Extensions methods to make it easier to work with Http headers
    /// </summary>
    public static class HttpRequestHeadersExtensions
    {
        /// <summary>
        /// Returns the value for header 'x-ads-acm-relatedsubjects' otherwise null
        /// </summary>
        public static string GetAcmRelatedSubjects(this HttpRequestHeaders headers)
        {
            string value;
            // Header names match without regard to case, and a repeated header gives only its
            // first value.
            if (!headers.TryGetValue("x-ads-acm-relatedsubjects", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-acm-namespace' otherwise null
        /// </summary>
        public static string GetAcmNamespace(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-acm-namespace", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-ctx-identity' otherwise null
        /// </summary>
        public static string GetContextIdentity(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-identity", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-ctx-user' otherwise null
        /// </summary>
        public static string GetContextUser(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-user", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-correlation-id' otherwise null
        /// </summary>
        public static string GetCorrelationId(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-correlation-id", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-request-id' otherwise null
        /// </summary>
        public static string GetRequestId(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-request-id", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-ctx-session' otherwise null
        /// </summary>
        public static string GetContextSession(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-session", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-ctx-tenant' otherwise null
        /// </summary>
        public static string GetContextTenant(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-tenant", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-ctx-job' otherwise null
        /// </summary>
        public static string GetContextJob(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-job", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-ctx-call' otherwise null
        /// </summary>
        public static string GetContextCall(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-call", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the value for header 'x-ads-consumer-src' otherwise null
        /// </summary>
        public static string GetConsumerSource(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-consumer-src", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the string value for the X-Forwarded-For header otherwise null
        /// </summary>
        public static string GetXForwardedFor(this HttpRequestHeaders headers)
        {
            IEnumerable<string> values;
            if (headers.TryGetValues("X-Forwarded-For", out values))
            {
                // Unlike the x-ads- readers, every value is kept, so a proxy chain reads as
                // "client,proxy1".
                return string.Join(",", values);
            }

            return null;
        }

        /// <summary>
        /// Returns the int value for the X-Forwarded-Port otherwise -1
        /// </summary>
        public static int GetXForwardedPort(this HttpRequestHeaders headers)
        {
            // -1 marks absence, and also a value that is not numeric.
            int port = -1;
            string value;
            // A header that is found but yields no number returns -1 as well.
            if (headers.TryGetValue("X-Forwarded-Port", out value) && int.TryParse(value, out port))
            {
                return port;
            }

            return -1;
        }

        /// <summary>
        /// Returns the string value for the X-Forwarded-Proto otherwise null
        /// </summary>
        public static string GetXForwardedProto(this HttpRequestHeaders headers)
        {
            string proto;
            // Only the first value is returned if the header repeats.
            if (headers.TryGetValue("X-Forwarded-Proto", out proto))
            {
                return proto;
            }

            return null;
        }
    }
}
