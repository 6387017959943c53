namespace Autodesk.SmartMonkey.SDK.Model
{
    /// <summary>The push service's settings, as the chat server gives them (010's NotPropsDTO).</summary>
    public class NotProps
    {
        public string BaseUri { get; set; }
        public string SubscribeKey { get; set; }
        public string SubscribeCipher { get; set; }
        public string ChannelNamespace { get; set; }
    }
}
