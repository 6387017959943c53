using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.RevitServer.Management.Client.ObjectModel
{
    /// <summary>
    ///     Project object.
    /// </summary>
    [DataContract]
    public class Project
    {
        /// <summary>
        ///     Project identifier.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        ///     Project version.
        /// </summary>
        [DataMember]
        public ProjectVersion Version { get; set; }

        /// <summary>
        ///     Project stated name.
        /// </summary>
        [DataMember]
        public string? Name { get; set; }

        /// <summary>
        /// External services config values.
        /// </summary>
        [DataMember]
        public IEnumerable<ExternalService?>? ExternalServices { get; set; }
    }
}
