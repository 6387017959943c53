using Autodesk.Dorvanex.A360Client.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Autodesk.Dorvanex.A360Client.DTO
{
    /// <summary>
    /// Represents basic user information
    /// </summary>
    [DataContract]
    public class BasicInfo
    {
        /// <summary>
        /// The display name. Equal to First Name + Last Name if First and Last name exist,
        /// otherwise assigned the email value.
        /// </summary>
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
        /// <summary>
        /// The unique id for an  A360 user.
        ///</summary>
        [DataMember(Name = "guid")]
        public string Guid { get; set; }
        ///<summary>
        /// The first name.
        ///</summary>
        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }
        ///<summary>
        /// The last name.
        ///</summary>
        [DataMember(Name = "lastName")]
        public string LastName { get; set; }
        ///<summary>
        /// The full name, namely first name + last name.
        ///</summary>
        [DataMember(Name = "fullName")]
        public string FullName { get; set; }
        ///<summary>
        /// The employee Id.
        ///</summary>
        [DataMember(Name = "employeeId")]
        public string EmployeeId { get; set; }
        ///<summary>
        /// The avatar URL.
        ///</summary>
        [DataMember(Name = "avatarUrl")]
        public string AvatarUrl { get; set; }
        ///<summary>
        /// The primary email of user.
        ///</summary>
        [DataMember(Name = "primaryEmail")]
        public string Email { get; set; }
    }

    /// <summary>
    /// Represents a hyperlink
    /// </summary>
    public class Link
    {
        /// <summary>
        /// A URI to something specified by this hyperlink.
        /// </summary>
        public string Href { get; set; }
        /// <summary>
        /// Title for the hyperlink.
        /// </summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// Plain property names with no contract attributes, so JSON binding relies on the serializer's
    /// default name matching.
    /// </summary>
    public class ProfileFields
    {
        public string DisplayName { get; set; }
        public string FieldName { get; set; }
        public string DataType { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The DataMember attribute takes effect only under a data contract, and this class carries no
    /// DataContract, so the JSON name likely binds by property name as usual.
    /// </summary>
    public class ProfileVisibleFields
    {
        /// <summary>
        /// Gets or sets the name of the prfile field, e.g., "FIRSTNAME".
        /// </summary>
        /// <value>The name of the field.</value>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the profile field.
        /// </summary>
        /// <value>The value of the field.</value> 
        public string Value { get; set; }
    }

    /// <summary>
    /// Represents a membership relationship between an account and another account or a group.
    /// </summary>
    public class Membership
    {
        /// <summary>
        /// The account Id.
        /// </summary>
        public string AccountId { get; set; }
        /// <summary>
        /// The membership type such as "Autodesk.BIM360.Account.Member"
        /// </summary>
        [JsonConverter(typeof(A360EnumConverter))]
        public MembershipType MembershipType { get; set; }
    }

    /// <summary>
    /// Represents information specific to a resource.
    /// </summary>
    [DataContract]
    public class Data
    {
        /// <summary>
        /// The BIM 360 docs folder Id when created for a project.
        /// </summary>
        [DataMember(Name = "fd")]
        public string FolderId { get; set; }

        /// <summary>
        /// The selections of hyperlinks related to the project.
        /// </summary>
        [DataMember(Name = "links")]
        [JsonConverter(typeof(A360JsonPathConverter<LinksJsonPath>))]
        public List<Link> Links { get; set; }
    }

    /// <summary>
    /// Represents an Error from A360 API.
    /// </summary>
    internal class A360Error
    {
        /// <summary>
        /// An "Id" specific to a A360 error message indicating the type of error.
        /// </summary>
        [JsonConverter(typeof(A360EnumConverter))]
        public ErrorId Id { get; set; }
        /// <summary>
        /// A string describing the error in English for the user to read.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// A key mapping to the message in some language.
        ///</summary>
        public string MessageKey { get; set; }
        /// <summary>
        /// Optional additional values which, when inserted into Message would create
        /// a more precise description of the error.
        /// </summary>
        [JsonConverter(typeof(A360JsonPathConverter<EmptyJsonPath>))]
        public List<string> Parameters { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Null parameters print as an empty string. For example, Parameters of ["a","b"]
            // prints as "Parameters:a,b".
            return string.Format("Id:{0}. Message:{1}. Key:{2}. Parameters:{3}",
                 Id,
                 Message,
                 MessageKey,
                 Parameters == null ? string.Empty : string.Join(",", Parameters));
        }
    }

    /// <summary>
    /// A360 hub has special relationships with projects and human resources
    /// </summary>
    [DataContract]
    public class Hub
    {
        /// <summary>
        /// Gets or sets the A360 hub name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets the owner id for this hub.
        /// </summary>
        [DataMember(Name = "owner")]
        public string OwnerId { get; set; }

        /// <summary>
        /// Gets the tenant id of this hub.
        /// </summary>
        [DataMember(Name = "tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Gets the role of current user in this hub.
        /// </summary>
        [DataMember(Name = "role")]
        [JsonConverter(typeof(A360EnumConverter))]
        public Role Role { get; set; }

        /// <summary>
        /// Gets the default hub flag.
        /// </summary>
        [DataMember(Name = "defaultHub")]
        public bool DefaultHub { get; set; }

        /// <summary>
        /// Gets the hub edition.
        /// </summary>
        [JsonConverter(typeof(A360EnumConverter))]
        [DataMember(Name = "edition")]
        public HubEdition Edition { get; set; }

        /// <summary>
        /// Gets the self URL link to this hub.
        /// </summary>
        [JsonConverter(typeof(A360JsonPathConverter<LinksJsonPath>))]
        [DataMember(Name = "links")]
        public List<Link> Links { get; set; }

        /// <summary>
        /// Gets the site name of this hub is deployed.
        /// </summary>
        [DataMember(Name = "siteName")]
        public string SiteName { get; set; }

        /// <summary>
        /// Gets the site URL where this hub is deployed.
        /// </summary>
        [DataMember(Name = "siteUrl")]
        public Uri SiteUrl { get; set; }
    }
}
