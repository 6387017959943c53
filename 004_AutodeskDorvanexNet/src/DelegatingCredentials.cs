namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Connection access credentials from the named credentials in the configuration and an ICredentialInformation token
    /// </summary>
    public class DelegatingCredentials : EnvironmentCredentials
    {
        private ICredentialInformation _credentialInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegatingCredentials"/> class with the named credentials and a ICredentialInformation implementation
        /// </summary>
        public DelegatingCredentials(string name, ICredentialInformation credInfo)
            : base(name)
        {
            // Checked here because GetFixedCredentials calls it on every call.
            Guard.IsNull(credInfo, "credInfo");
            _credentialInfo = credInfo;
        }

        /// <summary>
        /// Returns the fixed credentials object.
        /// </summary>
        public override FixedCredentials GetFixedCredentials()
        {
            // Key and secret come from the configured name, while the token fields are read again
            // on each call.
            var creds = base.GetFixedCredentials();
            creds.Token = _credentialInfo.GetToken();
            creds.TokenSecret = _credentialInfo.GetTokenSecret();
            return creds;
        }
    }
}
