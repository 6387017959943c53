using Autodesk.Dorvanex.A360Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.Dorvanex.A360Client.DTO
{
    /// <summary>
    /// The ids of the errors the service returns.
    /// </summary>
    public enum ErrorId
    {
        Unknown = 0,
        OAUTH_FAILED,
        MESSAGE_NO_SUCH_OBJECT,
        MESSAGE_SERVER_ERROR,
        ERROR_NO_SUCH_ENTITY,
        ERROR_INVALID_EDITION,
        EXCEPTION_UPLOAD_FAILED,
        EXCEPTION_SAME_DOCUMENT,
        EXCEPTION_CANNOTACCESS_GROUP,
    }

    public enum HubEdition
    {
        Unknown = 0,
        Personal,
        Business,
    }

    /// <summary>
    /// The kind of a project; a team project is a group.
    /// </summary>
    public enum ProjectType
    {
        Unknown = 0,
        Group,
        Document,
        Dynamic,
    }

    public enum Role
    {
        Unknown = 0,
        Member,
        Admin,
    }

    public enum MembershipType
    {
        Unknown = 0,
        Member,
        Admin,
    }

    /// <summary>
    /// A project of a hub.
    /// </summary>
    [DataContract]
    public class Project
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        [JsonConverter(typeof(A360EnumConverter))]
        public ProjectType Type { get; set; }

        /// <summary>
        /// The hub the project belongs to.
        /// </summary>
        [DataMember(Name = "hub")]
        public Hub Hub { get; set; }
    }

    /// <summary>
    /// A user's profile.
    /// </summary>
    [DataContract]
    public class User
    {
        [DataMember(Name = "accountId")]
        public string AccountId { get; set; }

        [DataMember(Name = "basicInfo")]
        public BasicInfo BasicInfo { get; set; }

        [DataMember(Name = "profileFields")]
        public List<ProfileFields> ProfileFields { get; set; }
    }

    /// <summary>
    /// A user found by a search.
    /// </summary>
    public class SearchedUser : User
    {
    }

    /// <summary>
    /// The members of a project: their profiles and memberships.
    /// </summary>
    [DataContract]
    public class Members
    {
        [DataMember(Name = "profiles")]
        public List<User> Profiles { get; set; }

        [DataMember(Name = "memberships")]
        public List<Membership> Memberships { get; set; }
    }
}
