using System;
using System.Runtime.Serialization;
using Autodesk.SmartMonkey.Contract;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// A data transfer object to transfer notifications
    /// info between services and clients
    /// </summary>
    [DataContract]
    public class NotPropsDTO
    {
        /// <summary>
        /// The setters are private, but DataContractSerializer still writes these members when it
        /// deserializes.
        /// </summary>
        [DataMember]
        public String BaseUri { get; private set; }

        /// <summary>
        /// The subscribe key as to subscribe a certain channel
        /// </summary>
        [DataMember]
        public string SubscribeKey { get; private set; }

        /// <summary>
        /// The subscribe cipher
        /// </summary>
        [DataMember]
        public string SubscribeCipher { get; private set; }

        /// <summary>
        /// support multi-environments in one publish key
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public String ChannelNamespace { get; set; }

        /// <summary>
        /// DataContractSerializer does not call this constructor on deserialization. It matters
        /// only for instances created in code.
        /// </summary>
        public NotPropsDTO(string baseUri, String subscribeKey, String subscribeCipher)
        {
            BaseUri = baseUri;
            SubscribeKey = subscribeKey;
            SubscribeCipher = subscribeCipher;
        }
    }
}
