using System;

namespace Autodesk.Dorvanex.Net {
    /// <summary>
    /// Represents details about a service request made to a
    /// service endpoint.
    /// </summary>
    public abstract class WebServiceRequest {
        /// <summary>
        /// Initializes an instance of the WebServiceRequest class.
        /// </summary>
        protected WebServiceRequest() : this(false, false, TimeSpan.FromSeconds(150)) {
        }

        /// <summary>
        /// Initializes an instance of the WebServiceRequest class.
        /// </summary>
        protected WebServiceRequest(bool cacheResponse, bool useCachedResponse, TimeSpan responseExpiration) {
            // Caching and reuse are independent flags, so a request may store its response without
            // reading from the cache, or the reverse. Without arguments both are off and the
            // expiration is 150 seconds, though RestServiceRequest passes one minute instead.
            this.CacheResponse = cacheResponse;
            this.CachedResponseExpiration = responseExpiration;
            // Metadata is created here and has only a private setter, so it is never null and
            // every request owns its own collection.
            this.Metadata = new WebServiceMessageMetadata();
            this.UseCachedResponse = useCachedResponse;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether or not the response
        /// from the service endpoint should be cached for future use.
        /// </summary>
        public bool CacheResponse { get; set; }

        /// <summary>
        /// Gets or sets a value representing how long cached responses should be valid.
        /// </summary>
        public TimeSpan CachedResponseExpiration { get; set; }

        /// <summary>
        /// Gets a collection containing arbitrary data associated with
        /// the request.
        /// </summary>
        public WebServiceMessageMetadata Metadata { get; private set; }

        /// <summary>
        /// Gets or sets a value that indicates whether or not an available cached
        /// response should be used for the request.
        /// </summary>
        public bool UseCachedResponse { get; set; }
    }
}
