/*
 * A user's contact book: the owner's UserId, the CategoryDTO groupings and the ContactDTO entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ContactBookDTO
    {
        [DataMember]
        public String UserId {get; set;}

        /// <summary>
        /// Both lists start empty on newly constructed books, but the setters accept null and
        /// deserialization does not run these initializers.
        /// </summary>
        private IEnumerable<CategoryDTO> _categories = new List<CategoryDTO>();
        [DataMember]
        public IEnumerable<CategoryDTO> Categories { get { return _categories; } set { _categories = value; } }

        private IEnumerable<ContactDTO> _contacts = new List<ContactDTO>();
        [DataMember]
        public IEnumerable<ContactDTO> Contacts{ get { return _contacts; } set { _contacts = value; } }
    }
}
