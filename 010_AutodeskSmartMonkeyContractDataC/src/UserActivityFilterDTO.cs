/*
 * Contracts for saved activity filters and tags: ActivityTagDTO describes one tag, and the
 * creation, update, deletion and response types carry a filter's name, keyword, TimeSpan and tag
 * id list through each operation. Creation, update and deletion carry the user's UserId; update
 * and deletion also name the filter by Id; the response returns Id without UserId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ActivityTagDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }
    }

    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ActivityFilterCreationDTO
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Keyword { get; set; }

        /// <summary>
        /// TimeSpan is a value type, so an unset window is TimeSpan.Zero and is always written.
        /// </summary>
        [DataMember]
        public TimeSpan TimeSpan { get; set; }

        /// <summary>
        /// TagIds has no initializer in the request types, so it is null unless the caller sets it,
        /// unlike ActivityFilterResponseDTO.
        /// </summary>
        [DataMember]
        public List<string> TagIds { get; set; }
    }

    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ActivityFilterDeletionDTO
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Id { get; set; }
    }

    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ActivityFilterUpdateDTO
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Keyword { get; set; }

        [DataMember]
        public TimeSpan TimeSpan { get; set; }

        [DataMember]
        public List<string> TagIds { get; set; }
    }

    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ActivityFilterResponseDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Keyword { get; set; }

        [DataMember]
        public TimeSpan TimeSpan { get; set; }

        /// <summary>
        /// New responses start with an empty list so tag ids can be added at once; deserialization
        /// does not run this initializer.
        /// </summary>
        private List<String> _tagIds = new List<String>();
        [DataMember]
        public List<String> TagIds { get { return _tagIds; } set { _tagIds = value; } }
    }
}
