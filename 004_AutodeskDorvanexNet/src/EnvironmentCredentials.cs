using Autodesk.Dorvanex.Configuration;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Connection access credentials from the named credentials in the configuration
    /// </summary>
    public class EnvironmentCredentials : IWebServiceCredentials
    {
        private FixedCredentials _credentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentCredentials"/> class with the passed credentials
        /// </summary>
        public EnvironmentCredentials(string name)
            : this(name, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentCredentials"/> class with the passed credentials
        /// </summary>
        public EnvironmentCredentials(string name, string token)
            : this(name, token, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentCredentials"/> class with the passed credentials
        /// </summary>
        public EnvironmentCredentials(string name, string token, string tokenSecret)
        {
            // The name is checked before the configuration lookup that depends on it.
            Guard.IsNullOrWhiteSpace(name, "name");

            // Only key and secret come from the named configuration entry; token and token secret
            // always come from the arguments.
            var creds = Settings.CredentialsSettings.Credentials.GetCredentials(name);
            // The lookup result is checked before its Key and Secret are read below.
            Guard.IsNull(creds, "creds");
            _credentials = new FixedCredentials()
            {
                AccessKey = creds.Key,
                SecretKey = creds.Secret,
                Token = token,
                TokenSecret = tokenSecret
            };
        }

        /// <summary>
        /// Returns the fixed credentials object.
        /// </summary>
        public virtual FixedCredentials GetFixedCredentials()
        {
            // Virtual so that DelegatingCredentials can set the token fields on the returned
            // object.
            return _credentials.Copy();
        }
    }
}
