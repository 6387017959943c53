/*
 * Response with one page of UserActivityDTO items plus TotalCount, the number of matches overall.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class Activities_Get_Response
    {
        /// <summary>
        /// A new response starts with an empty list; deserialization skips field initializers, so a
        /// message without Activities leaves it null.
        /// </summary>
        private IEnumerable<UserActivityDTO> _activities = new List<UserActivityDTO>();
        [DataMember]
        public IEnumerable<UserActivityDTO> Activities 
        {
            get { return _activities; }
            set { _activities = value; }
        }

        [DataMember]
        public int TotalCount { set; get; }
    }
}
