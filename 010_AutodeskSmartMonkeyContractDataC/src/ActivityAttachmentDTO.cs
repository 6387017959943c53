/*
 * One attachment on an activity: its ActivityObjectType, an optional text Message and an optional
 * list of FileData.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ActivityAttachmentDTO
    {
        [DataMember]
        public ActivityObjectType Type { get; set; }

        /// <summary>
        /// Message and Files are both left out of the message while they are null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public String Message { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public IEnumerable<FileData> Files { get; set; }
    }
}
