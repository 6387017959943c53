/*
 * Pair of a key and a session name fixed by the constructor; the private setters still let the
 * serializer fill them when reading.
 */
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract]
    public class SessionTokenDTO
    {
        [DataMember]
        public string Key { get; private set; }
        [DataMember]
        public string SessionName { get; private set; }

        public SessionTokenDTO(string key, string sessionName)
        {
            this.Key = key;
            this.SessionName = sessionName;
        }
    }
}
