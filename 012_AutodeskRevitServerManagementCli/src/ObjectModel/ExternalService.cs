using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.RevitServer.Management.Client.ObjectModel
{
    /// <summary>
    ///     External services config values.
    /// </summary>
    public class ExternalService
    {
        /// <summary>
        ///     Config ID.
        /// </summary>
        [DataMember]
        public string? Id { get; set; }

        /// <summary>
        ///     Config Name.
        /// </summary>
        [DataMember]
        public string? Name { get; set; }

        /// <summary>
        ///     Config Data values.
        /// </summary>
        [DataMember]
        public Dictionary<string, object>? Data { get; set; }
    }
}
