/*
 * Adds a bearer Authorization header to outgoing requests and caches an OAuth2 access token in
 * each signer instance. SignAsync reuses the cached token until its computed expiry. Once the
 * token has expired, it fetches a new one from the request's host using the credentials' access
 * and secret keys, then writes the header.
 */
using System.Threading.Tasks;
using System;
using Autodesk.Dorvanex.Net;

namespace Autodesk.Dorvanex.Net.Http
{
    public class OAuth2RequestSigner : IWebServiceRequestSigner
    {
        private string _accessToken;
        private DateTime? _tokenExpirationTime;

        private bool IsTokenValid()
        {
            if (string.IsNullOrWhiteSpace(_accessToken)) return false;
            // A token with no expiry time is treated as invalid, which forces a refresh on the
            // next call.
            if (_tokenExpirationTime.HasValue) return (_tokenExpirationTime.Value.Subtract(DateTime.UtcNow).TotalSeconds) > 0;
            else return false;
        }

        public async Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials)
        {
            if (!IsTokenValid())
            {
                var oAuthManager = new OAuthManager(data.RequestUri.Host, credentials.AccessKey, credentials.SecretKey);
                var tokenResponse = await oAuthManager.GetOAuth2AccessToken().ConfigureAwait(false);

                // Subtracting 60 seconds renews the token a minute early; for example, expires_in
                // "3600" gives an expiry 3540 seconds from now.
                this._tokenExpirationTime = DateTime.UtcNow.AddSeconds(Convert.ToInt32(tokenResponse.ExpirationTime) - 60);  //expiration time is required!
                this._accessToken = tokenResponse.AccessToken;
            }

            data.Headers["Authorization"] = "Bearer " + this._accessToken;
        }
    }
}
