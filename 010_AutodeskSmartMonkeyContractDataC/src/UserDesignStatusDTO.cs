/*
 * Design status reported for a user: the product and model names and a feature command with its
 * description, all strings and all written even when null.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class UserDesignStatusDTO
    {
        [DataMember]
        public String ProductName { get; set; }

        [DataMember]
        public String ModelName { get; set; }
        
        [DataMember]
        public String FeatureCommand { get; set; }

        [DataMember]
        public String FeatureDescription { get; set; }
    }
}
