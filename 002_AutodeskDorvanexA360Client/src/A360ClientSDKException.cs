using System;
using System.Net;

namespace Autodesk.Dorvanex.A360Client
{
    /// <summary>
    /// A exception returned by this SDK, which can be caussed by the A360 service or the SDK itself.
    /// </summary>
    public class A360ClientSDKException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="errorCode">An error code.</param>
        /// <param name="message">A message returned by the service or the SDK.</param>
        /// <param name="innerException">A caused exception.</param>
        public A360ClientSDKException(
            ErrorCode errorCode = ErrorCode.Unknown,
            string message = null,
            Exception innerException = null) : base(message, innerException)
        {
            // ErrorCode is read-only after construction. StatusCode and RequestURI are set
            // afterwards by whoever throws the exception, and they stay null when the SDK itself
            // raises the error.
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// The error code.
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// The status code returned from the A360 service.
        /// </summary>
        public HttpStatusCode? StatusCode { get; set; }

        /// <summary>
        /// A URI used in the failed request.
        /// </summary>
        public Uri RequestURI { get; set; }
    }
}
