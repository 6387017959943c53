/*
 * Carries one project across a service boundary as a data contract in the given XML namespace: its
 * ids, name, hub, link, member users and models, each serialized as a data member under its
 * property name.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using SmartMonkey.SDK.Model;

    [DataContract(Namespace = "http://schemas.example/acrd2.0/smartmonkey/")]
    public class ProjectDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string CompositeId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string HubUri { get; set; }
        [DataMember]
        public string HubId { get; set; }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public IEnumerable<A360User> Members { get; set; }

        [DataMember]
        public IEnumerable<RevitDoc> Models { get; set; }
    }
}
