/*
 * Defines the string keys of the "http" log facet, including the facet name itself, and exposes
 * five of the keys as its required fields through an enumerable property.
 */
using System.Collections.Generic;

namespace Autodesk.Dorvanex.Net.Http
{
    public static class HttpFacet
    {
        public const string FacetName = "http";
        public const string FormParams = "http_form_params";
        public const string Method = "http_method";
        public const string RemoteIp = "http_remoteip";
        public const string RequestHeaders = "http_request_headers";
        public const string RequestLength = "http_request_len";
        public const string ResponseCode = "http_response_code";
        public const string ResponseHeaders = "http_response_headers";
        public const string UserAgent = "http_user_agent";
        public const string Url = "http_url";
        public const string Version = "http_version";

        /// <summary>
        /// FormParams, RequestHeaders, RequestLength, ResponseHeaders and UserAgent are left out,
        /// so only these five keys are in the required set.
        /// </summary>
        private static readonly string[] _requiredFields = new string[]
        { 
            Method, 
            RemoteIp, 
            ResponseCode, 
            Url, 
            Version 
        };

        /// <summary>
        /// Gets the RequiredFields for the facet.
        /// </summary>
        public static IEnumerable<string> RequiredFields
        {
            get
            {
                return _requiredFields;
            }
        }
    }
}
