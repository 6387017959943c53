using PubnubApi;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
    /// <summary>
    /// Notification client pubnub proxy wrapper.
    /// </summary>
    public interface IPubnubProxy
    {
        /// <summary>
        /// Adds pubnub subscribe callback.
        /// </summary>
        /// <param name="subscribeCallback">Subscribe callback.</param>
        void AddListener(SubscribeCallback subscribeCallback);

        /// <summary>
        /// Subscribes pubnub channel.
        /// </summary>
        /// <param name="channelId">Pubnub channel id.</param>
        void Subscribe(string channelId);

        /// <summary>
        /// Unsubscribes pubnub channel.
        /// </summary>
        /// <param name="channelId">Pubnub channel id.</param>
        void Unsubscribe(string channelId);

        /// <summary>
        /// Unsubscribes all pubnub channels.
        /// </summary>
        void UnsubscribeAll();
    }
}
