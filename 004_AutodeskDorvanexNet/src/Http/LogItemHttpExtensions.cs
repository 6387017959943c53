using Autodesk.Dorvanex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Extensions to the LogItem item to set the properties of the http facet
    /// </summary>
    public static class LogItemHttpExtensions
    {
        /// <summary>
        /// Sets the log item properties to <see cref="HttpRequestMessage"/> to add an "http" facet to the log item
        /// </summary>
        public static void Http(this LogItem item, HttpRequestMessage request)
        {
            item.AddIncludedFacet(HttpFacet.FacetName);

            // Prepopulate any dorvanex- headers neede by specific facets
            HeaderNames.CopyFacetHeaders(request.Headers, item);

            item.SetHttpMethod(request.Method);
            // All X-Forwarded-For values joined by commas, or null when the header is absent.
            item.SetHttpRemoteIp(request.Headers.GetXForwardedFor());
            // Only headers whose names start with "x-ads-" are recorded.
            item.SetHttpRequestHeaders(request.Headers);
            // Zero when there is no content or no Content-Length header.
            item.SetHttpRequestLength(request.Content != null ? request.Content.Headers.ContentLength.GetValueOrDefault() : 0);
            item.SetHttpUserAgent(request.Headers.UserAgent.ToString());
            item.SetHttpUrl(request.RequestUri);
            item.SetHttpVersion(request.Version);
        }

        /// <summary>
        /// Sets the log item properties to <see cref="HttpResponseMessage"/> to add an "http" facet to the log item
        /// </summary>
        public static void Http(this LogItem item, HttpResponseMessage response)
        {
            item.AddIncludedFacet(HttpFacet.FacetName);
            // Status takes the reason phrase text, while the numeric code goes to
            // http_response_code.
            item.SetStatus(response.ReasonPhrase);
            item.SetHttpResponseCode(response.StatusCode);
            item.SetHttpResponseHeaders(response.Headers);
        }

        /// <summary>
        /// Sets the value of the 'http_form_params' log item property
        /// </summary>
        public static void SetHttpFormParameters(this LogItem item, IDictionary<string, string> value)
        {
            item.Properties[HttpFacet.FormParams] = ToFormParametersString(value);
        }

        /// <summary>
        /// Sets the value of the 'http_method' log item property from an <see cref="HttpMethod"/>
        /// </summary>
        public static void SetHttpMethod(this LogItem item, HttpMethod value)
        {
            // The method text, such as "GET".
            item.Properties[HttpFacet.Method] = value.ToString();
        }

        /// <summary>
        /// Sets the value of the 'http_method' log item property from a string
        /// </summary>
        public static void SetHttpMethod(this LogItem item, string value)
        {
            item.Properties[HttpFacet.Method] = value;
        }

        /// <summary>
        ///  Sets the value of the 'http_remoteip' log item property
        /// </summary>
        public static void SetHttpRemoteIp(this LogItem item, string value)
        {
            item.Properties[HttpFacet.RemoteIp] = value;
        }

        /// <summary>
        /// Sets the value of the 'http_request_headers' log item property with all headers which contain a 'x-ads-' prefix
        /// </summary>
        public static void SetHttpRequestHeaders(this LogItem item, HttpHeaders value)
        {
            SetHttpRequestHeaders(item, value, "x-ads-");
        }

        /// <summary>
        /// Sets the value of the 'http_request_headers' log item property with all headers which contain a 'headerPrefix'
        /// </summary>
        public static void SetHttpRequestHeaders(this LogItem item, HttpHeaders value, string headerPrefix)
        {
            item.Properties[HttpFacet.RequestHeaders] = ToHeadersString(value, headerPrefix);
        }

        /// <summary>
        /// Sets the value of the 'http_request_headers' log item property with all headers which contain a 'x-ads-' prefix
        /// </summary>
        public static void SetHttpRequestHeaders(this LogItem item, IDictionary<string, string> value)
        {
            SetHttpRequestHeaders(item, value, "x-ads-");
        }

        /// <summary>
        /// Sets the value of the 'http_request_headers' log item property with all headers which contain a 'headerPrefix'
        /// </summary>
        public static void SetHttpRequestHeaders(this LogItem item, IDictionary<string, string> value, string headerPrefix)
        {
            item.Properties[HttpFacet.RequestHeaders] = ToHeadersString(value, headerPrefix);
        }

        /// <summary>
        /// Sets the value of the 'http_request_len' log item property
        /// </summary>
        public static void SetHttpRequestLength(this LogItem item, long value)
        {
            item.Properties[HttpFacet.RequestLength] = value;
        }

        /// <summary>
        /// Sets the value of the 'http_response_code' log item property
        /// </summary>
        public static void SetHttpResponseCode(this LogItem item, HttpStatusCode value)
        {
            // Stored as number text, such as "404", unlike the metric names, which use the enum
            // name.
            item.Properties[HttpFacet.ResponseCode] = ((int)value).ToString();
        }

        /// <summary>
        /// Sets the value of the 'http_response_headers' log item property with all headers which contain a 'x-ads-' prefix
        /// </summary>
        public static void SetHttpResponseHeaders(this LogItem item, HttpHeaders value)
        {
            SetHttpResponseHeaders(item, value, "x-ads-");
        }

        /// <summary>
        /// Sets the value of the 'http_response_headers' log item property with all headers which contain a 'headerPrefix'
        /// </summary>
        public static void SetHttpResponseHeaders(this LogItem item, HttpHeaders value, string headerPrefix)
        {
            item.Properties[HttpFacet.ResponseHeaders] = ToHeadersString(value, headerPrefix);
        }

        /// <summary>
        /// Sets the value of the 'http_response_headers' log item property with all headers which contain a 'x-ads-' prefix
        /// </summary>
        public static void SetHttpResponseHeaders(this LogItem item, IDictionary<string, string> value)
        {
            SetHttpResponseHeaders(item, value, "x-ads-");
        }

        /// <summary>
        /// Sets the value of the 'http_response_headers' log item property with all headers which contain a 'headerPrefix' 
        /// </summary>
        public static void SetHttpResponseHeaders(this LogItem item, IDictionary<string, string> value, string headerPrefix)
        {
            item.Properties[HttpFacet.ResponseHeaders] = ToHeadersString(value, headerPrefix);
        }

        /// <summary>
        /// Sets the value of the 'http_user_agent' log item property
        /// </summary>
        public static void SetHttpUserAgent(this LogItem item, string value)
        {
            item.Properties[HttpFacet.UserAgent] = value;
        }

        /// <summary>
        /// Sets the value of the 'http_url' log item property
        /// </summary>
        public static void SetHttpUrl(this LogItem item, Uri value)
        {
            item.Properties[HttpFacet.Url] = value.ToString();
        }

        /// <summary>
        /// Sets the value of the 'http_version' log item property
        /// </summary>
        public static void SetHttpVersion(this LogItem item, Version value)
        {
            item.Properties[HttpFacet.Version] = value.ToString();
        }

        /// <summary>
        /// Sets the value of the 'origin_server' log item property
        /// </summary>
        public static void SetOriginServer(this LogItem item)
        {
            string hostname;

            // If running on an AWS EC2 instance, get the hostname from the meta-data
            try
            {
                // Request to the instance meta-data service; the generalSettings constant
                // "MetadataServiceUrl" points it at another address.
                var setting = Dorvanex.Configuration.Settings.GeneralSettings.Constants.GetConstant("MetadataServiceUrl");
                WebRequest request = WebRequest.Create(setting != null ? setting.Value : "http://169.254.169.254/latest/meta-data/local-hostname");
                // A 1000 ms limit bounds the wait when the meta-data address does not answer.
                request.Timeout = 1000;
                WebResponse response = request.GetResponse();
                System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream());
                hostname = reader.ReadToEnd();
            }
            catch (Exception)
            {
                // Any failure, including that timeout, falls back to the local machine name.
                hostname = Dns.GetHostName();
            }

            // Written to LogItem.GlobalProperties, shared by all items, not to this item's
            // Properties.
            LogItem.GlobalProperties["origin_server"] = hostname;
        }

        /// <summary>
        /// Example: a=1 and b=2 give "{a=1&amp;b=2}", and an empty dictionary gives "{}".
        /// </summary>
        private static string ToFormParametersString(IDictionary<string, string> value)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{");

            List<string> list = new List<string>();
            foreach (KeyValuePair<string, string> kvp in value)
            {
                list.Add(string.Format("{0}={1}", kvp.Key, kvp.Value));
            }

            builder.Append(string.Join("&", list));

            builder.Append("}");
            return builder.ToString();
        }

        private static string ToHeadersString(HttpHeaders headers, string headerPrefix)
        {
            IDictionary<string, string> dict = null;
            if (headers != null)
            {
                // Several values of one header are joined with semicolons, such as "a=1;2".
                dict = headers.ToDictionary(h => h.Key, h => String.Join(";", h.Value));
            }

            return ToHeadersString(dict, headerPrefix);
        }

        private static string ToHeadersString(IDictionary<string, string> headers, string headerPrefix)
        {
            IEnumerable<string> list = null;

            if (headers != null)
            {
                // A null, empty or whitespace prefix records every header.
                if (!string.IsNullOrWhiteSpace(headerPrefix))
                {
                    // StartsWith here is case-sensitive and culture-sensitive, so "X-Ads-Id" does
                    // not match "x-ads-".
                    list = from header in headers
                           where header.Key.StartsWith(headerPrefix)
                           select string.Format("{0}={1}", header.Key, header.Value);
                }
                else
                {
                    list = from header in headers
                           select string.Format("{0}={1}", header.Key, header.Value);
                }
            }

            // Null headers give "{}".
            return BuildHeaderString(list);
        }

        private static string BuildHeaderString(IEnumerable<string> list)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{");

            if (list != null)
            {
                // Example: "{x-ads-request-id=abc,x-ads-ctx-user=u}".
                builder.Append(string.Join(",", list));
            }

            builder.Append("}");
            return builder.ToString();
        }
    }
}
