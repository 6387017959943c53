/*
 * Describes a group: id, name, description, GroupTypeObject, a FileData profile picture, creation
 * time, a ProjectId Guid, an int Version and the member list. GroupMemberDTO pairs each member's
 * UserDTO with a GroupInfoObject.
 */
using System;
using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// Provide group information
    /// </summary>
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class GroupInfoDTO
    {
        [DataMember]
        public string GroupId { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public string GroupDescription { get; set; }

        [DataMember]
        public GroupTypeObject GroupType { get; set; }

        [DataMember]
        public FileData ProfilePicture { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public int Version { get; set; }

        /// <summary>
        /// Members has no initializer, so it is null until assigned, and it is written as null
        /// rather than omitted.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.IList<GroupMemberDTO> Members { get; set; }

    }

    /// <summary>
    /// Provide group member information
    /// </summary>
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class GroupMemberDTO
    {
        [DataMember]
        public UserDTO User { get; set; }

        /// <summary>
        /// GroupInfo is a GroupInfoObject, a separate type from GroupInfoDTO.
        /// </summary>
        [DataMember]
        public GroupInfoObject GroupInfo { get; set; }
    }
}
