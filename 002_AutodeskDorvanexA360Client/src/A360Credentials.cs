namespace Autodesk.Dorvanex.A360Client
{
    /// <summary>
    /// Abstract class for A360 credentials.
    /// </summary>
    public abstract class A360Credentials
    {
        /// <summary>
        /// Returns fixed credentials for the user.
        /// </summary>
        /// <returns></returns>
        public abstract FixedCredentials GetFixedCredentials();

        /// <summary>
        /// Abstract method for signature.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public abstract string SignRequest(System.Uri url, string method);
    }
}
