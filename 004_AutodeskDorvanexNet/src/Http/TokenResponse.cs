/*
 * Data shapes for an OAuth2 token endpoint's JSON reply, mapped by Json.NET attribute names. There
 * is a success body with token type, lifetime and access token, and an error body with messages
 * and a code.
 */
using System.Net;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Net.Http
{
    public class TokenErrorResponse
    {
        [JsonProperty(PropertyName = "developerMessage")]
        public string DeveloperMessage { get; set; }

        [JsonProperty(PropertyName = "userMessage")]
        public string UserMessage { get; set; }

        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// The JSON key for this property contains a space.
        /// </summary>
        [JsonProperty(PropertyName = "more info")]
        public string MoreInfo { get; set; }
    }

    public class TokenResponse
    {
        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Holds the lifetime in seconds as a string, which the OAuth2 signer converts with
        /// Convert.ToInt32.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public string ExpirationTime { get; set; }

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// StatusCode and ErrorResponse have no JsonProperty attribute, so Json.NET maps them by
        /// their own property names.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
        public TokenErrorResponse ErrorResponse { get; set; }
    }
}
