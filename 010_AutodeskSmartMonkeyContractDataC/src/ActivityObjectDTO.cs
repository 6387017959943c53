/*
 * Describes one party in an activity, used as the Subject or Object of UserActivityDTO, by id,
 * ActivityObjectType, display name and thumbnail string; every member is written even when null.
 */
using System;
using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ActivityObjectDTO
    {
        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public ActivityObjectType Type { get; set; }

        [DataMember]
        public String DisplayName { get; set; }

        [DataMember]
        public String Thumbnail { get; set; }
    }
}
