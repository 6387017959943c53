// Stand-in for the push-messaging SDK (PubnubApi, not served): only the members the cache service core (008) calls.
// It connects to no network: it keeps its configuration, listeners and subscribed channels in memory, and a
// subscribe or unsubscribe reports its status to the listeners. The push service itself is this process: a state one
// client sets on a channel (SetPresenceState) reaches, as a "state-change" presence event, the listeners of every
// client subscribed to that channel under the same subscribe key.
using System;
using System.Collections.Generic;
using System.Linq;
using PubnubApi.Security.Crypto;

namespace PubnubApi
{
    public class UserId
    {
        public UserId(string value) { Value = value; }
        public string Value { get; }
    }

    public enum PNReconnectionPolicy { NONE, LINEAR, EXPONENTIAL }

    public class PNConfiguration
    {
        public PNConfiguration(UserId userId) { UserId = userId; }
        public UserId UserId { get; }
        public string SubscribeKey { get; set; }
        public CryptoModule CryptoModule { get; set; }
        public bool Secure { get; set; }
        public PNReconnectionPolicy ReconnectionPolicy { get; set; }
        public int PresenceTimeout { get; set; }
        public int PresenceInterval { get; private set; }
        public string Origin { get; set; }

        public PNConfiguration SetPresenceTimeoutWithCustomInterval(int timeout, int interval)
        {
            PresenceTimeout = timeout;
            PresenceInterval = interval;
            return this;
        }
    }

    public enum PNOperationType { PNSubscribeOperation, PNUnsubscribeOperation }

    public enum PNStatusCategory
    {
        PNConnectedCategory, PNUnexpectedDisconnectCategory, PNTimeoutCategory, PNNetworkIssuesCategory,
        PNReconnectedCategory, PNDisconnectedCategory, PNTLSConnectionFailedCategory
    }

    public class PNStatus
    {
        public PNOperationType Operation { get; set; }
        public PNStatusCategory Category { get; set; }
    }

    public class PNMessageResult<T>
    {
        public string Channel { get; set; }
        public T Message { get; set; }
    }

    public class PNPresenceEventResult
    {
        public string Event { get; set; }
        public string Channel { get; set; }
        public Dictionary<string, object> State { get; set; }
    }

    public abstract class SubscribeCallback
    {
        public abstract void Message<T>(Pubnub pubnub, PNMessageResult<T> message);
        public abstract void Presence(Pubnub pubnub, PNPresenceEventResult presence);
        public abstract void Status(Pubnub pubnub, PNStatus status);
    }

    public class SubscribeCallbackExt : SubscribeCallback
    {
        private readonly Action<Pubnub, PNMessageResult<object>> _message;
        private readonly Action<Pubnub, PNPresenceEventResult> _presence;
        private readonly Action<Pubnub, PNStatus> _status;

        public SubscribeCallbackExt(Action<Pubnub, PNMessageResult<object>> message, Action<Pubnub, PNPresenceEventResult> presence, Action<Pubnub, PNStatus> status)
        {
            _message = message;
            _presence = presence;
            _status = status;
        }

        public override void Message<T>(Pubnub pubnub, PNMessageResult<T> message) =>
            _message(pubnub, new PNMessageResult<object> { Channel = message.Channel, Message = message.Message });
        public override void Presence(Pubnub pubnub, PNPresenceEventResult presence) => _presence(pubnub, presence);
        public override void Status(Pubnub pubnub, PNStatus status) => _status(pubnub, status);
    }

    public class Pubnub
    {
        private static readonly Dictionary<string, HashSet<Pubnub>> Subscribers = new Dictionary<string, HashSet<Pubnub>>();
        private readonly List<SubscribeCallback> _listeners = new List<SubscribeCallback>();
        private readonly HashSet<string> _channels = new HashSet<string>();

        public Pubnub(PNConfiguration configuration) { Configuration = configuration; }

        public PNConfiguration Configuration { get; }

        public IReadOnlyCollection<string> SubscribedChannels { get { lock (_channels) return _channels.ToList(); } }

        public void AddListener(SubscribeCallback listener) { lock (_listeners) _listeners.Add(listener); }

        public SubscribeOperation<T> Subscribe<T>() => new SubscribeOperation<T>(this, true);

        public SubscribeOperation<T> Unsubscribe<T>() => new SubscribeOperation<T>(this, false);

        public void UnsubscribeAll<T>() => Change(SubscribedChannels.ToArray(), false);

        public SetPresenceStateOperation SetPresenceState() => new SetPresenceStateOperation(this);

        internal void Publish(string[] channels, Dictionary<string, object> state)
        {
            foreach (var channel in channels)
            {
                Pubnub[] subscribers;
                lock (Subscribers) subscribers = Subscribers.TryGetValue(channel, out var set) ? set.ToArray() : new Pubnub[0];
                foreach (var subscriber in subscribers.Where(s => s.Configuration.SubscribeKey == Configuration.SubscribeKey))
                {
                    SubscribeCallback[] listeners;
                    lock (subscriber._listeners) listeners = subscriber._listeners.ToArray();
                    foreach (var listener in listeners)
                        listener.Presence(subscriber, new PNPresenceEventResult { Event = "state-change", Channel = channel, State = state });
                }
            }
        }

        internal void Change(string[] channels, bool subscribe)
        {
            lock (_channels)
            {
                foreach (var channel in channels)
                {
                    if (subscribe) _channels.Add(channel); else _channels.Remove(channel);
                    lock (Subscribers)
                    {
                        if (!Subscribers.TryGetValue(channel, out var set)) Subscribers[channel] = set = new HashSet<Pubnub>();
                        if (subscribe) set.Add(this); else set.Remove(this);
                    }
                }
            }
            var status = new PNStatus
            {
                Operation = subscribe ? PNOperationType.PNSubscribeOperation : PNOperationType.PNUnsubscribeOperation,
                Category = subscribe ? PNStatusCategory.PNConnectedCategory : PNStatusCategory.PNDisconnectedCategory
            };
            SubscribeCallback[] listeners;
            lock (_listeners) listeners = _listeners.ToArray();
            // Listeners run synchronously on the calling thread before Execute returns; the SDK
            // calls them later, from its own threads, once the service answers.
            foreach (var listener in listeners) listener.Status(this, status);
        }
    }

    public class SubscribeOperation<T>
    {
        private readonly Pubnub _pubnub;
        private readonly bool _subscribe;
        private string[] _channels = new string[0];

        internal SubscribeOperation(Pubnub pubnub, bool subscribe)
        {
            _pubnub = pubnub;
            _subscribe = subscribe;
        }

        public SubscribeOperation<T> Channels(string[] channels) { _channels = channels; return this; }

        /// <summary>
        /// Ignored in this stub. In the SDK it also subscribes to the channels' presence channels,
        /// and only then do presence events, including join, leave and timeout, arrive. Here only
        /// state-change events from SetPresenceState arrive, and subscribers get them with or
        /// without this call.
        /// </summary>
        public SubscribeOperation<T> WithPresence() => this;

        public void Execute() => _pubnub.Change(_channels, _subscribe);
    }

    public class SetPresenceStateOperation
    {
        private readonly Pubnub _pubnub;
        private string[] _channels = new string[0];
        private Dictionary<string, object> _state = new Dictionary<string, object>();

        internal SetPresenceStateOperation(Pubnub pubnub) { _pubnub = pubnub; }

        public SetPresenceStateOperation Channels(string[] channels) { _channels = channels; return this; }

        public SetPresenceStateOperation State(Dictionary<string, object> state) { _state = state; return this; }

        public void Execute() => _pubnub.Publish(_channels, _state);
    }
}

namespace PubnubApi.Security.Crypto
{
    using PubnubApi.Security.Crypto.Cryptors;

    public class CryptoModule
    {
        /// <summary>
        /// Only keeps the cryptors; this stub encrypts and decrypts nothing, unlike the SDK's
        /// module.
        /// </summary>
        public CryptoModule(ICryptor cryptor, List<ICryptor> fallbackCryptors)
        {
            Cryptor = cryptor;
            FallbackCryptors = fallbackCryptors;
        }
        public ICryptor Cryptor { get; }
        public List<ICryptor> FallbackCryptors { get; }
    }
}

namespace PubnubApi.Security.Crypto.Cryptors
{
    public interface ICryptor
    {
        string CipherKey { get; }
    }

    public class AesCbcCryptor : ICryptor
    {
        public AesCbcCryptor(string cipherKey) { CipherKey = cipherKey; }
        public string CipherKey { get; }
    }

    public class LegacyCryptor : ICryptor
    {
        public LegacyCryptor(string cipherKey) { CipherKey = cipherKey; }
        public string CipherKey { get; }
    }
}
