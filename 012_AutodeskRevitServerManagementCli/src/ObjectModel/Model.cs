using System;
using System.Runtime.Serialization;

namespace Autodesk.RevitServer.Management.Client.ObjectModel
{
    /// <summary>
    /// Model object.
    /// </summary>
    [DataContract]
    public class Model
    {
        /// <summary>
        /// Model identifier.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Model's Name (without file extension).
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Model's URN.
        /// </summary>
        [DataMember]
        public string LineageURN { get; set; }

        /// <summary>
        /// The physical path of the model.
        /// Please avoid using it, as it will be removed in a future release.
        /// </summary>
        [DataMember]
        public string LogicalPath { get; set; }

        /// <summary>
        /// Last user who modified the file. The optional field will be set only on newer servers.
        /// The field will be read only.
        /// </summary>
        [DataMember]
        public string LastUserEdited { get; set; }

        /// <summary>
        /// Last time the file was edited. The optional field will be set only on newer servers.
        /// The field will be read only.
        /// </summary>
        [DataMember]
        public DateTime LastTimeModified { get; set; }

        /// <summary>
        /// The set of checked out users of the model. Can be equal to null, that state means that model has no checked out users.
        /// </summary>
        [DataMember]
        public string[] Users { get; set; }

        /// <summary>
        /// The TimeStamp of the deletion, if the model was deleted.
        /// </summary>
        [DataMember]
        public DateTime? DeletedTime { get; set; }

        /// <summary>
        /// The User who performed the deletion, if the model was deleted.
        /// </summary>
        [DataMember]
        public string DeletedBy { get; set; }

        /// <summary>
        /// The Container URN of the model.
        /// </summary>
        [DataMember]
        public string ParentURN { get; set; }

    }
}
