using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// Provide project ID, name and a list of added or removed user IDs
    /// </summary>
    [DataContract]
    public class AddOrRemoveProjectUserDTO
    {
        /// <summary>
        /// Both ends must use the same default namespace for these members to match.
        /// </summary>
        [DataMember]
        public string ProjectId { get; set; }
        [DataMember]
        public string ProjectName { get; set; }
        /// <summary>
        /// The same list is used for additions and removals, so the operation being called decides
        /// which one it means.
        /// </summary>
        [DataMember]
        public IList<String> AddedOrRemovedUserIds { get; set; }
    }
}
