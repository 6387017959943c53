/*
 * Bundles a user's identifier with their design and communication status objects; either may be
 * null, since nothing here creates them.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    using System.Runtime.Serialization;

    [DataContractAttribute(Namespace = PlatformStrings.ContractNamespace)]
    public class UserStatusDTO
    {
        [DataMember]
        public string UserId { get; set; }
        [DataMember]
        public UserDesignStatusDTO DesignStatus { get; set; }
        [DataMember]
        public UserCommunicationStatusDTO CommunicationStatus { get; set; }
    }
}
