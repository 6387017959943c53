/*
 * Carries one user's identifiers as a data contract: a Guid user id plus the A360ProId, AutodeskId
 * and AutodeskUserName strings.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class A360ProUserDTO
    {
        [DataMember]
        public Guid UserId { get; set; }
        [DataMember]
        public String A360ProId { get; set; }
        [DataMember]
        public String AutodeskId { get; set; }
        [DataMember]
        public String AutodeskUserName { get; set; }
    }
}
