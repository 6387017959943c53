/*
 * Creates exceptions without throwing them, so callers write throw Exceptions.NotFound(). The
 * HttpResponseException instances make ASP.NET Web API end the request with the given status code
 * rather than a generic server error.
 */
using System;
using System.Net;
using System.Web.Http;

namespace Autodesk.Dorvanex.Http
{
    public static class Exceptions
    {
        /// <summary>
        /// The name is passed as the exception message, because the single-string ArgumentException
        /// constructor takes a message, not a parameter name.
        /// </summary>
        public static Exception Argument(string paramName)
        {
            return new ArgumentException(paramName);
        }

        public static Exception ArgumentNull(string paramName)
        {
            return new ArgumentNullException(paramName);
        }

        public static Exception BadRequest()
        {
            return new HttpResponseException(HttpStatusCode.BadRequest);
        }

        public static Exception Forbidden()
        {
            return new HttpResponseException(HttpStatusCode.Forbidden);
        }

        public static Exception HttpRequestStatus(HttpStatusCode statusCode)
        {
            return new HttpRequestStatusException(statusCode);
        }

        public static Exception InternalServerError()
        {
            return new HttpResponseException(HttpStatusCode.InternalServerError);
        }

        public static Exception InvalidOperation(string message)
        {
            return new InvalidOperationException(message);
        }

        public static Exception NotFound()
        {
            return new HttpResponseException(HttpStatusCode.NotFound);
        }

        public static Exception Unauthorized()
        {
            return new HttpResponseException(HttpStatusCode.Unauthorized);
        }

        public static Exception UnsupportedMediaType()
        {
            return new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
        }
    }
}
