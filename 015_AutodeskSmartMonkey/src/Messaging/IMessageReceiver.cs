using System;
using System.Collections.Generic;

namespace SmartMonkey.Messaging
{
    /// <summary>A receiver of the push service's messages, one subscription a channel.</summary>
    public interface IMessageReceiver
    {
        /// <summary>The push service's settings: "Notifications_Server_Base_Uri", "Subscribe_Key", "Channel_Namespace" (optional), ….</summary>
        void Init(IDictionary<string, string> configs);

        /// <summary>Hands each frame received on the channel to onMessage; false when not set up or already subscribed.</summary>
        bool Subscribe(string channel, Action<string> onMessage);

        /// <summary>False when the channel was not subscribed.</summary>
        bool Unsubscribe(string channel);
    }
}
