using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>  
    /// Transfer object for storage configuration to clients  
    /// </summary>  
    [DataContract]
    public class StorageConfigurationDTO
    {
        /// <summary>
        /// ProviderName tells the consumer how to read the keys in Attributes.
        /// </summary>
        [DataMember]
        public string ProviderName { get; private set; }

        /// <summary>  
        /// Users are expected to consume the attributes provided from this dictionary in a  
        /// appropriate manner for their specific storage provider.  
        /// We tried to only unroll what we need from all storage providers for now but  
        /// this dictionary provides the generic functionality that will accommodate  
        /// any number of providers in the future  
        /// </summary>  
        [DataMember]
        public Dictionary<String, String> Attributes { get; private set; }

        /// <summary>
        /// This constructor leaves Attributes and ProviderName null. Consumers must handle null
        /// before reading keys.
        /// </summary>
        public StorageConfigurationDTO() { }

        /// <summary>  
        /// Creates the dto from the given storage configuration  
        /// </summary>  
        /// <param name="attributes">The configuration attributes</param>  
        public StorageConfigurationDTO(Dictionary<String, String> attributes, String providerName)
        {
            // The caller's dictionary is stored as given, not copied, so later changes to it show
            // through.
            this.Attributes = attributes;
            this.ProviderName = providerName;
        }

    }
}
