namespace Autodesk.Dorvanex.Net {
    /// <summary>
    /// Represents a response data received from a service endpoint.
    /// </summary>
    public class WebServiceResponse {
        /// <summary>
        /// Initializes an instance of the WebServiceResponse class.
        /// </summary>
        public WebServiceResponse() {
            // The response gets its own metadata instance, separate from the request's, so entries
            // written to one never show up in the other.
            this.Metadata = new WebServiceMessageMetadata();
        }

        /// <summary>
        /// Gets metadata associated with the response.
        /// </summary>
        public WebServiceMessageMetadata Metadata { get; private set; }

        /// <summary>
        /// Gets or sets a request that generated the current response.
        /// </summary>
        public WebServiceRequest Request { get; set; }
    }
}
