/*
 * Pairs a client's version and architecture request with a reply giving the newest build, a
 * description, where to get it and the lowest version still accepted.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Unknown is pinned to zero, so an Arch that was never set reads as Unknown.
    /// </summary>
    public enum OSArch { Unknown = 0, X86, X64 }

    [DataContract(Namespace = PlatformStrings.ContractNamespace)] 
    public class ClientVersionControlRequsetDTO
    {
        [DataMember] 
        public Version Version { get; set; }

        [DataMember] 
        public OSArch Arch { get; set; }
    }

    [DataContract(Namespace = PlatformStrings.ContractNamespace)] 
    public class ClientVersionControlDTO
    {
        [DataMember] 
        public Version LatestVersion { get; set; }

        [DataMember] 
        public string Description { get; set; }

        [DataMember] 
        public string DownloadAddress { get; set; }

        [DataMember] 
        public Version AcceptableLowestVersion { get; set; }
    }
}
