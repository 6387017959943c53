namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// The purpose of this credentials implementation is to allow creation of web service clients that don't require an API key.
    /// </summary>
    public class NullCredentials : IWebServiceCredentials
    {
        /// <summary>
        /// One empty credentials object is created per instance and the same object is returned on
        /// every call.
        /// </summary>
        private FixedCredentials _credentials;

        public NullCredentials()
        {
            _credentials = new FixedCredentials();
        }

        public FixedCredentials GetFixedCredentials()
        {
            return _credentials;
        }
    }
}
