using System;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Event after a web service is sent from the server
    /// </summary>
    public class AfterResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AfterResponseEventArgs"/> class.
        /// </summary>
        public AfterResponseEventArgs(WebServiceResponse response)
        {
            // The response is stored as passed, with no null check, and the private setter keeps
            // handlers from replacing it.
            Response = response;
        }

        /// <summary>
        /// The web service response
        /// </summary>
        public WebServiceResponse Response { get; private set; }
    }
}
