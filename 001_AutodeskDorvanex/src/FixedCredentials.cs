namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     A set of access credentials: consumer key and secret, and optionally a token and its secret.
    /// </summary>
    public class FixedCredentials
    {
        public FixedCredentials()
        {
        }

        public FixedCredentials(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }

        public string AccessKey { get; set; }

        public string SecretKey { get; set; }

        public string Token { get; set; }

        public string TokenSecret { get; set; }

        /// <summary>
        ///     A copy that can be changed without changing this one.
        /// </summary>
        public FixedCredentials Copy()
        {
            return (FixedCredentials)MemberwiseClone();
        }
    }
}
