/*
 * Describes a user profile for serialization, with nested job, social, contact and location
 * objects. The constructor fills all four nested objects, but deserialization does not run
 * constructors, so a received instance may have them null. The DataContract attribute sets no
 * namespace, so this type takes the serializer's default namespace built from its CLR namespace
 * rather than the shared contract namespace.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    using System;
    using System.Runtime.Serialization;
    using Autodesk;
    using global::SmartMonkey.Common;

    [DataContract]
    public class UserDTO
    {
        public UserDTO()
        {
            JobProfile = new JobProfile();
            Social = new Social();
            ContactInfo = new ContactInfo();
            Location = new Location();
        }

        /// <summary>
        /// Id and AutodeskID have no EmitDefaultValue setting, so they are always written, even as
        /// an empty Guid or a null string.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// With EmitDefaultValue=false, a null string or a zero enum is left out of the output, so
        /// a reader sees it as absent rather than empty.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public string A360ProId { get; set; }

        [DataMember]
        public string AutodeskID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string AutodeskUserName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DisplayName { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public string AvatarPath { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public Gender Gender { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public string CreatedOn { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public string UpdatedOn { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public UserOnlineStatus Status { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public UserCredentialType Type { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public JobProfile JobProfile { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public Social Social { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public ContactInfo ContactInfo { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public Location Location { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ModelId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ModelName { get; set; }
    }
}
