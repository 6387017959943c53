using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Autodesk.Dorvanex.Net {
    /// <summary>
    /// Represents configuration data used by the OAuth10aSigningHandler instance when performing
    /// the OAuth signing process.
    /// </summary>
    public class OAuth10aContext {
        /// <summary>
        /// Initializes an instance of the OAuth10aContext class.
        /// </summary>
        public OAuth10aContext() {
            // Parameters starts empty and cannot be replaced, only filled, so callers can always
            // add entries without a null check. Because it is a Dictionary, adding the same key
            // twice throws, and the indexer overwrites instead. The other properties start as null
            // and are not checked here.
            this.Parameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the consumer key to use when signing the request.
        /// </summary>
        public string ConsumerKey { get; set; }

        /// <summary>
        /// Gets or sets the consumer secret to use when signing the request.
        /// </summary>
        public string ConsumerSecret { get; set; }

        /// <summary>
        /// Gets or sets the Http method to use when signing the request.
        /// </summary>
        public HttpMethod Method { get; set; }

        /// <summary>
        /// Gets or sets the nonce to use when signing the request.
        /// </summary>
        public string Nonce { get; set; }

        /// <summary>
        /// Gets a dictionary containing extra parameters to include 
        /// in the signing process.
        /// </summary>
        public IDictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// Gets or sets the Uri to use when signing the request.
        /// </summary>
        public Uri RequestUri { get; set; }

        /// <summary>
        /// Gets or sets the time stamp to use when signing the request.
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the token to use when signing the request.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the token secret to use when signing the request.
        /// </summary>
        public string TokenSecret { get; set; }        
    }
}
