using System;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Event before a web service is sent from the server
    /// </summary>
    public class BeforeRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeRequestEventArgs"/> class.
        /// </summary>
        public BeforeRequestEventArgs(WebServiceRequest request)
        {
            // The request is stored as passed, with no null check, and the private setter keeps
            // handlers from replacing it.
            Request = request;
        }

        /// <summary>
        /// The web service request
        /// </summary>
        public WebServiceRequest Request { get; private set; }
    }
}
