/*
 * Pairs a user id with a model id for an active model update, under the default contract
 * namespace.
 */
using System.Runtime.Serialization;

namespace SmartMonkey.Contract.DataContracts
{
    [DataContract]
    public class UpdateActiveModelDTO
    {
        [DataMember]
        public string UserId { get; set; }
        [DataMember]
        public string ModelId { get; set; }
    }
}
