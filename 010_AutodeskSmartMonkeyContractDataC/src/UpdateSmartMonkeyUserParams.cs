using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// Parameters to register and update SmartMonkeyUser
    /// </summary>
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class UpdateSmartMonkeyUserParams
    {
        /// <summary>
        /// Signature and accessToken are used to validate the request and return the User object from the oauth server.
        /// </summary>
        [DataMember]
        public string signature { get; set; }
        /// <summary>
        /// Assume this user object was created by calling MembershipServiceProxy.GetUserById() or created by copying all fields of a user obtained by this call
        /// </summary>
        [DataMember]
        public UserDTO user { get; set; }

        /// <summary>
        /// The access token is checked together with the signature, so both must come from the same
        /// sign-in.
        /// </summary>
        [DataMember]
        public string accessToken { get; set; }
        /// <summary>
        /// macAddress is no longer required by the server. It is still provided for dual mode.
        /// The macAddress deprecation process is to have it still passed from user account agent (UAA)
        /// to client for a while but the HTTP APIs will no longer verify it.
        /// Once the migration from c# to javascript user context is done, macAddress will be completely removed
        /// in both the users context in client and UAA data as well as the HTTP APIs that use it for
        /// verification.
        /// </summary>
        [DataMember]
        public string macAddress { get; set; }

        /// <summary>
        /// Indicate that the oauth server that does the user authorization (i.e. autodesk cookie based 401)
        /// </summary>
        [DataMember]
        public OAuthServerType oauthType { get; set; }
    }
}
