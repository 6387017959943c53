using System.Net;

namespace Autodesk.Dorvanex.Net.Http {
    /// <summary>
    /// Represents a response data received from a RESTful service endpoint.
    /// </summary>
    public abstract class RestServiceResponse : WebServiceResponse {
        /// <summary>
        /// Initializes an instance of the RestServiceResponse class.
        /// </summary>
        public RestServiceResponse() {
            // New responses are treated as fully buffered unless the code that builds them clears
            // this flag.
            this.IsBuffered = true;
        }

        /// <summary>
        /// Gets a value representing whether or not the response was received without errors.
        /// </summary>
        public bool IsSuccessStatusCode {
            get {
                // Any code from 200 through 299 counts as success, such as 204 No Content or 206
                // Partial Content, while 199 and 300 both return false. The cast is needed because
                // HttpStatusCode defines no member for 299.
                return this.StatusCode >= HttpStatusCode.OK && this.StatusCode <= (HttpStatusCode)299;
            }
        }

        /// <summary>
        /// Gets or sets a status code representing whether or not the request was processed without
        /// errors.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the status description related to the status code
        /// received in the response.
        /// </summary>
        public string ReasonPhrase { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the response is fully 
        /// buffered into memory.
        /// </summary>
        public bool IsBuffered { get; set; }        
    }
}
