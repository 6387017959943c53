/*
 * Publishes network and service availability as two separate flags, plus the object that raised
 * the change, through the event base.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class NetworkBrokenEventArgs
    {
        /// <summary>
        /// Who initialized this call
        /// </summary>
        public object       Sender { get; set; }
        public bool         isNetWorkAvailable { get; set; }
        public bool         isSMKServiceAvailable { get; set; }
    }

    public class NetworkBrokenEvent : EventBase<NetworkBrokenEvent, NetworkBrokenEventArgs>
    {
    }
}
