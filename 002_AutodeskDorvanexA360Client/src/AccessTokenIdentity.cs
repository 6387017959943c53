namespace Autodesk.Dorvanex.A360Client
{
    #region Using namespaces

    using System.Net.Http;
    using Autodesk.Dorvanex.Http;

    #endregion

    /// <summary>
    /// Represents the identity model for a user.
    /// </summary>
    public class AccessTokenIdentity : IUserIdentity
    {
        #region Public constructors

        /// <summary>
        /// Creates an instance of AccessTokenIdentity
        /// </summary>
        /// <param name="accessToken">Access token corresponding to the user</param>
        public AccessTokenIdentity(string accessToken)
        {
            // Rejects null, empty and whitespace-only tokens, so the header added below always has
            // content.
            Guard.IsNullOrWhiteSpace(accessToken, "accessToken");

            Identity = accessToken;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the identity of the user or room or box or account.
        /// </summary>
        public string Identity
        {
            get; private set;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Setup the request for user authentication.
        /// </summary>
        /// <param name="request">Http request message containing user access token</param>
        public void MarshallRequest(HttpRequestMessage request)
        {
            Guard.IsNull(request, "request");
            // Headers.Add appends rather than replaces, so marshalling the same message twice
            // would send the header twice.
            request.Headers.Add("x-user-access-token", Identity);
        }
        #endregion
    }
}
