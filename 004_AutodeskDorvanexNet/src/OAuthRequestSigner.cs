using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    ///     Signs requests with an OAuth 1.0a Authorization header made from the client's credentials;
    ///     credentials without an access key leave the request unsigned.
    /// </summary>
    public class OAuthRequestSigner : IWebServiceRequestSigner
    {
        public Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials)
        {
            Guard.IsNull(data, "data");
            if (credentials != null && !string.IsNullOrWhiteSpace(credentials.AccessKey))
            {
                var manager = new OAuthManager(credentials.AccessKey, credentials.SecretKey, credentials.Token, credentials.TokenSecret);
                data.Headers["Authorization"] = manager.GenerateAuthorizationHeader(data.Method, data.RequestUri).ToString();
            }

            return Task.FromResult(0);
        }
    }
}
