using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex.A360Client
{
    /// <summary>
    /// The consumer key and consumer secret are available, and the signing logic is premitted within the SDK.
    /// </summary>
    public class BasicCredentials : A360Credentials
    {
        FixedCredentials _credentials = null;

        public BasicCredentials(string consumerKey, string consumerSecret)
        {
            Guard.IsNullOrWhiteSpace(consumerKey, "consumerKey");
            Guard.IsNullOrWhiteSpace(consumerSecret, "consumerSecret");
            // Both values are validated first, so a FixedCredentials instance is always created
            // with a non-blank key and secret.
            _credentials = new FixedCredentials(consumerKey, consumerSecret);
        }

        public override FixedCredentials GetFixedCredentials()
        {
            return _credentials;
        }

        public override string SignRequest(System.Uri url, string method)
        {
            Guard.IsNull(url, "url");
            Guard.IsNullOrWhiteSpace(method, "method");

            // This returns a two-legged OAuth header value that is signed with the fixed key pair
            // for this URL and method.
            return HttpClientHelper.Get2LeggedOAuthAuthenticationHeader(url, method, _credentials);
        }
    }
}
