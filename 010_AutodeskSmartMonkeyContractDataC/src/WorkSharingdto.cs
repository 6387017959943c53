/*
 * Records one user's work-sharing link to a file by identifier and central file name; all five
 * members are strings and are written even when null.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = PlatformStrings.ContractNamespace)]
    public class WorkSharingDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string RevitAccount { get; set; }

        [DataMember]
        public string FileId { get; set; }

        [DataMember]
        public string CentralFileName { get; set; }
    }
}
