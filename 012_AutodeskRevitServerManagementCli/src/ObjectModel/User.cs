using System.Runtime.Serialization;

namespace Autodesk.RevitServer.Management.Client.ObjectModel
{
    /// <summary>
    ///     User information.
    /// </summary>
    public class User
    {
        /// <summary>
        /// the user id
        /// </summary>
        [DataMember]
        public string Id { get; set; }
        /// <summary>
        /// true if the user is authorized.
        /// </summary>
        [DataMember]
        public bool IsAuthorized { get; set; }
        /// <summary>
        /// true if the user is authorized with single user cloud models.
        /// </summary>
        [DataMember]
        public bool IsAuthorizedWithSingleUserCloudModels { get; set; }
    }
}
