namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Connection access credentials from passed parameters
    /// </summary>
    public class BasicCredentials : IWebServiceCredentials
    {
        /// <summary>
        /// Set once in the constructor; callers only reach it through GetFixedCredentials.
        /// </summary>
        private FixedCredentials _credentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicCredentials"/> class with the passed credentials
        /// </summary>
        public BasicCredentials(string key, string secret)
            : this(key, secret, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicCredentials"/> class with the passed credentials
        /// </summary>
        public BasicCredentials(string key, string secret, string token)
            : this(key, secret, token, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicCredentials"/> class with the passed credentials
        /// </summary>
        public BasicCredentials(string key, string secret, string token, string tokenSecret)
        {
            // The shorter constructors pass null for token and token secret, so those stay null
            // unless given.
            _credentials = new FixedCredentials()
            {
                AccessKey = key,
                SecretKey = secret,
                Token = token,
                TokenSecret = tokenSecret
            };
        }

        /// <summary>
        /// Returns the fixed credentials object.
        /// </summary>
        public FixedCredentials GetFixedCredentials()
        {
            // Each call returns the result of Copy rather than the stored field itself.
            return _credentials.Copy();
        }
    }
}
