using System;

namespace Autodesk.Dorvanex.Net.Http {
    /// <summary>
    /// Represents a request to a RESTful service.
    /// </summary>
    public abstract class RestServiceRequest : WebServiceRequest {
        /// <summary>
        /// Initializes an instance of the RestServiceRequest class.
        /// </summary>
        protected RestServiceRequest() : this(false, false, TimeSpan.FromMinutes(1)) {
        }

        /// <summary>
        /// Initializes an instance of the RestServiceRequest class.
        /// </summary>
        protected RestServiceRequest(bool cacheResponse, bool useCachedResponse, TimeSpan responseExpiration) : base(cacheResponse, useCachedResponse, responseExpiration) {
        }
    }
}
