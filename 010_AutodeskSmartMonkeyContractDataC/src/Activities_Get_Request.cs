/*
 * Request for one page of user activities, filtered by lists of participant and tag ids and
 * optionally by a model id, with StartIndex and Count choosing the window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class Activities_Get_Request
    {
        [DataMember]
        public IList<String> ParticipantIds { get; set; }

        [DataMember]
        public IList<String> TagIds { get; set; }

        /// <summary>
        /// EmitDefaultValue false leaves ActiveModelId out of the message when it is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public String ActiveModelId { get; set; }

        [DataMember]
        public int StartIndex { get; set; }

        [DataMember]
        public int Count { get; set; }
    }
}
