/*
 * Returned after authentication: the user's Guid, a token and token secret pair, the user name and
 * an OxygenId string.
 */
using System;
using System.Runtime.Serialization;
using Autodesk.SmartMonkey.Contract;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class Membership_Authenticate_Response
    {
        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public String Token { get; set; }

        /// <summary>
        /// TokenSecret is an ordinary data member, so every serialized response includes it.
        /// </summary>
        [DataMember]
        public String TokenSecret { get; set; }

        [DataMember]
        public String UserName { get; set; }

        [DataMember]
        public String OxygenId { get; set; }
    }
}
