/*
 * One entry in a recent chat list: an id and name, its ChatType, and a nullable LastTime, so a
 * record can carry no time.
 */
using System;
using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class RecentChatRecordDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ChatType Type { get; set; }

        [DataMember]
        public DateTime? LastTime { get; set; }
    }
}
