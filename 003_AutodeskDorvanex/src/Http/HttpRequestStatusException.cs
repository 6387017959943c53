using System.Net;
using System.Net.Http;

namespace Autodesk.Dorvanex.Http
{
    /// <summary>
    ///     A request that came back with an unsuccessful status.
    /// </summary>
    public class HttpRequestStatusException : HttpRequestException
    {
        public HttpRequestStatusException(HttpStatusCode statusCode)
            : base(string.Format("Response status code does not indicate success: {0} ({1}).", (int)statusCode, statusCode))
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
