/*
 * Carries one communicator's identifier with three separate on/off flags for the communicator,
 * audio and video; nothing here ties the audio or video flag to CommunicatorEnabled.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    using System.Runtime.Serialization;

    [DataContractAttribute(Namespace = PlatformStrings.ContractNamespace)]
    public class UserCommunicationStatusDTO
    {
        [DataMember]
        public string CommunicatorId {get;set;}
        
        [DataMember]
        public bool CommunicatorEnabled {get;set;}
        
        [DataMember]
        public bool AudioEnabled {get;set;}
        
        [DataMember]
        public bool VideoEnabled {get;set;}
    }
}
