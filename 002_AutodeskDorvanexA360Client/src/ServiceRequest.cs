/*
 * Shared base for outgoing requests. It holds the access token, hub, HTTP method and retry
 * options, and writes the common headers onto an HttpRequestMessage. Subclasses supply the
 * endpoint through GetEndpoint and may override MarshallRequest to add content.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using Autodesk.Dorvanex.Logging;
using Autodesk.Dorvanex.Http;
using Autodesk.Dorvanex.A360Client.Utilities;

namespace Autodesk.Dorvanex.A360Client
{
    /// <summary>
    /// This class represents a service request, which could carry 
    /// <see cref="T:System.Net.Http.HttpRequestMessage"/> to target http service
    /// </summary>
    public abstract class ServiceRequest
    {
        /// <summary>
        /// GetCurrentMethod here is the static constructor of ServiceRequest, so every subclass
        /// shares one logger named after ServiceRequest.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal abstract Uri GetEndpoint();

        /// <summary>
        /// Every other constructor chains here, so all requests default to exponential retry and
        /// GET unless a subclass changes them.
        /// </summary>
        public ServiceRequest()
        {
            this.RetryOptions = RetryOptions.DefaultExponential;
            this.Method = HttpMethod.Get;
        }

        public ServiceRequest(string accessToken)
            : this()
        {
            Guard.IsNullOrWhiteSpace(accessToken, "accessToken");
            this.AccessToken = accessToken;
        }

        /// <summary>
        /// Requires a non-blank token and a non-null hub. Only the setters can leave either unset
        /// later.
        /// </summary>
        public ServiceRequest(string accessToken, Uri hub)
            : this()
        {
            Guard.IsNullOrWhiteSpace(accessToken, "accessToken");
            Guard.IsNull(hub, "hub");
            this.AccessToken = accessToken;
            this.Hub = hub;
        }

        public RetryOptions RetryOptions { get; set; }

        /// <summary>
        /// A360 Request ID. It's only available after message handler successfully send this request to A360.
        /// </summary>
        public string RequestId { get; set; }

        ///<summary>
        /// Http request method <see cref="T:System.Net.Http.HttpMethod"/>
        /// </summary>
        public HttpMethod Method { get; protected set; }

        public string AccessToken { get; set; }

        public Uri Hub { get; set; }

        /// <summary>
        /// The token header is added only when AccessToken is non-null. Subclasses that override
        /// without calling this method send no such header.
        /// </summary>
        internal virtual void MarshallRequest(HttpRequestMessage request)
        {
            if (this.AccessToken != null)
                request.Headers.Add("x-user-access-token", this.AccessToken);

            request.Method = this.Method;
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Only the hub's scheme, host and port are copied, so any path or query on Hub is ignored.
        /// Callers must add their own path. A null Hub throws before anything is built.
        /// </summary>
        protected UriStringBuilder GetUriStringBuilder()
        {
            if (this.Hub == null)
                throw new ArgumentNullException("Hub address is required for this request.");

            return new UriStringBuilder
            {
                Scheme = Hub.Scheme,
                Host = Hub.Host,
                Port = Hub.Port,
            };
        }

    }
}
