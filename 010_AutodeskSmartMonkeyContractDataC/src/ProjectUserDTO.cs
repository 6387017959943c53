/*
 * A project member: the UserDTO, the time of their latest sync and the ActivityComplementState of
 * that sync.
 */
using System;
using System.Runtime.Serialization;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class ProjectUserDTO
    {
        [DataMember]
        public UserDTO User { get; set; }

        [DataMember]
        public DateTime LatestSyncTime { get; set; }

        [DataMember]
        public ActivityComplementState SyncState { get; set; }
    }
}
