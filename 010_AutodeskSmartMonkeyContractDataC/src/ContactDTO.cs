/*
 * Defines a contact entry that pairs a UserDTO profile with a UserStatusDTO, and CategoryDTO, a
 * named group owned by one user that refers to its contacts by id strings rather than by holding
 * ContactDTO objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ContactDTO
    {
        //Information of user profile
        [DataMember]
        public UserDTO Profile {get; set;}

        //Status of current user
        [DataMember]
        public UserStatusDTO Status { get; set; }

        /// <summary>
        /// There is no parameterless constructor; Status stays null until it is assigned.
        /// </summary>
        public ContactDTO(UserDTO profile)
        {
            Profile = profile;
        }
    }

    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class CategoryDTO
    {
        [DataMember]
        public String UserId { get; set; }

        [DataMember]
        public String CategoryName { get; set; }

        [DataMember]
        public String CategoryId { get; set; }

        private List<String> _contactIds = new List<String>();
        [DataMember]
        public List<String> ContactIds { get { return _contactIds; } set { _contactIds = value; } }

        /// <summary>
        /// Stores the caller's list reference, not a copy, so later changes to that list show here;
        /// passing null replaces the initial empty list with null.
        /// </summary>
        public CategoryDTO(String userId, String name, String id, List<String> contactIds)
        {
            UserId = userId;
            CategoryName = name;
            CategoryId = id;
            ContactIds = contactIds;
        }
    }
}
