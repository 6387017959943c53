/*
 * Thin wrapper over one Pubnub instance built from the given configuration. It exposes only
 * listener registration and channel subscribe and unsubscribe, behind an interface.
 */
using PubnubApi;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
    public interface IPubnubProxy
    {
        void AddListener(SubscribeCallback subscribeCallback);

        void Subscribe(string channelId);

        void Unsubscribe(string channelId);

        void UnsubscribeAll();
    }
    public class PubnubProxy : IPubnubProxy
    {
        private readonly Pubnub _pubnub;
        public PubnubProxy(PNConfiguration pubnubConfig)
        {
            _pubnub = new Pubnub(pubnubConfig);
        }

        public void AddListener(SubscribeCallback subscribeCallback)
        {
            _pubnub.AddListener(subscribeCallback);
        }

        public void Subscribe(string channelId)
        {
            // Each subscription also joins presence for the channel, which is what delivers the
            // presence events the registered listener receives.
            _pubnub.Subscribe<string>().Channels(new[] { channelId }).WithPresence().Execute();
        }

        public void Unsubscribe(string channelId)
        {
            _pubnub.Unsubscribe<string>().Channels(new[] { channelId }).Execute();
        }

        public void UnsubscribeAll()
        {
            _pubnub.UnsubscribeAll<string>();
        }
    }
}
