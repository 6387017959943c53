/*
 * Request to send a chat message of a ChatType to ToId from a named user, optionally with one
 * FileData, a project name and a list of user ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Autodesk.SmartMonkey.Contract;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// Declared without a contract namespace, unlike most contracts here, so it takes the default
    /// derived from the CLR namespace.
    /// </summary>
    [DataContract]
    public class Message_Send_Request
    {
        [DataMember]
        public String Message { get; set; }

        [DataMember]
        public ChatType ChatType { get; set; }

        [DataMember]
        public string ToId { get; set; }

        [DataMember]
        public string FromUserId { get; set; }

        [DataMember]
        public string FromUserName { get; set; }

        [DataMember]
        public Boolean ContainsFile { get; set; }

        /// <summary>
        /// FileData, ProjectName and UserIds are each left out of the message while null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public FileData FileData { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ProjectName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public IEnumerable<string> UserIds { get; set; }
    }
}
