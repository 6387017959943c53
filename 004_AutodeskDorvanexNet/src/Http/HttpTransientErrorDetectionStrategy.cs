/*
 * Tells the transient fault handling retry policy whether a failed HTTP call should be retried. An
 * HttpResponseException counts as transient only when its response status falls in a class of
 * codes listed in the RetryOptions passed to the constructor. An HttpRequestException is always
 * treated as transient. Any other exception, or a response exception with no response, is not.
 */
using Autodesk.Dorvanex.Http;
using Microsoft.Practices.TransientFaultHandling;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;


namespace Autodesk.Dorvanex.Net.Http
{
    public class HttpTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        private RetryOptions _options;

        public HttpTransientErrorDetectionStrategy(RetryOptions options)
        {
            _options = options;
        }

        public bool IsTransient(Exception ex)
        {
            if (ex is HttpResponseException)
            {
                var httpResponseEx = ex as HttpResponseException;
                if(httpResponseEx.Response == null)
                    return false;

                // For example, a 503 maps to ServerError5XX and is retried only if RetryOnRanges
                // contains that range.
                var responseStatusRange = ToRange(httpResponseEx.Response.StatusCode);
                if (_options.RetryOnRanges.Contains(responseStatusRange))
                    return true;
                else
                    return false;
            }
            else if(ex is HttpRequestException)
            {
                return true;
            }

            return false;
        }

        private RetryOptions.StatusCodeRange ToRange(HttpStatusCode statusCode)
        {
            var sc =(int) statusCode;
            if (sc >= 100 && sc <= 199)
                return RetryOptions.StatusCodeRange.Informational1XX;
            if (sc >= 200 && sc <= 299)
                return RetryOptions.StatusCodeRange.Success2XX;
            if (sc >= 300 && sc <= 399)
                return RetryOptions.StatusCodeRange.Redirection3XX;
            if (sc >= 400 && sc <= 499)
                return RetryOptions.StatusCodeRange.ClientError4XX;

            // Any code outside 100 to 499 lands here, including codes below 100 or above 599, so
            // they are all classed as server errors.
            return RetryOptions.StatusCodeRange.ServerError5XX;
        }
    }
}
