/*
 * One activity record in subject, verb and object form: a Subject ActivityObjectDTO performs an
 * ActivityVerb, optionally on an Object and with an ActivityComplement and attachments, plus its
 * id, ActivitySource and creation and modification times.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class UserActivityDTO
    {
        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public ActivitySource Source { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime ModifiedOn { get; set; }

        [DataMember]
        public ActivityObjectDTO Subject { get; set; }

        [DataMember]
        public ActivityVerb Verb { get; set; }

        /// <summary>
        /// Object is left out of the message when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ActivityObjectDTO Object { get; set; }

        /// <summary>
        /// Omitted only when it holds its default value; if ActivityComplement is an enum or
        /// struct, that default is its zero value rather than null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ActivityComplement Complement { get; set; }

        /// <summary>
        /// Starts empty on new instances; an empty list is not the default value, so it is still
        /// written, while null is omitted.
        /// </summary>
        private IEnumerable<ActivityAttachmentDTO> _attachments = new List<ActivityAttachmentDTO>();
        [DataMember(EmitDefaultValue = false)]
        public IEnumerable<ActivityAttachmentDTO> Attachments
        {
            get { return _attachments; }
            set { _attachments = value; }
        }
    }
}
