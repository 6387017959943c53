/*
 * Credential set of a path, an access key id, a secret access key and a session token plus an
 * Expiration time, all assigned only through the constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    [DataContract]
    public class TemporaryCredentialsDTO
    {
        [DataMember]
        public string Path { get; private set; }

        [DataMember]
        public string AccessKeyId { get; private set; }

        /// <summary>
        /// The secret is an ordinary data member, so it is written into every serialized instance.
        /// </summary>
        [DataMember]
        public string SecretAccessKey { get; private set; }

        [DataMember]
        public string SessionToken { get; private set; }

        /// <summary>
        /// Expiration is stored exactly as passed; nothing here converts it or checks its
        /// DateTimeKind.
        /// </summary>
        [DataMember]
        public DateTime Expiration { get; private set; }

        public TemporaryCredentialsDTO(string path, string accessKeyId, string secretAccessKey, string sessionToken, DateTime expiration)
        {
            Path = path;
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
            SessionToken = sessionToken;
            Expiration = expiration;
        }
    }
}
