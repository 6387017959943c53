using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Autodesk.Dorvanex.Net;

namespace Autodesk.Dorvanex.Http
{
    /// <summary>
    ///     Helpers for clients that build their own requests. It lives in the Net assembly because it
    ///     signs through <see cref="OAuthManager"/>.
    /// </summary>
    public static class HttpClientHelper
    {
        /// <summary>
        ///     The framework's User-Agent product token.
        /// </summary>
        public static ProductInfoHeaderValue ProductHeader
        {
            get
            {
                var name = typeof(HttpClientHelper).Assembly.GetName();
                return new ProductInfoHeaderValue(name.Name, name.Version.ToString());
            }
        }

        /// <summary>
        ///     The OAuth 1.0a (two-legged: consumer key and secret, no token) parameters of the request's Authorization
        ///     header, the part after the "OAuth" scheme that the caller puts in front of them.
        /// </summary>
        public static string Get2LeggedOAuthAuthenticationHeader(Uri url, string method, FixedCredentials credentials)
        {
            Guard.IsNull(credentials, "credentials");
            var manager = new OAuthManager(credentials.AccessKey, credentials.SecretKey);
            return manager.GenerateAuthorizationHeader(new HttpMethod(method), url).Parameter;
        }
    }
}
