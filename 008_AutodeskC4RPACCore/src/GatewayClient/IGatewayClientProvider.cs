namespace Autodesk.C4R.PAC.Core.GatewayClient
{
    /// <summary>
    /// Geo region based gateway client provider.
    /// </summary>
    public interface IGatewayClientProvider<out T>
    {
        /// <summary>
        /// Returns gateway client.
        /// </summary>
        /// <param name="region">Geo region.</param>
        /// <returns>Gateway client or null if geo region is not supported.</returns>
        T GetClient(string region);
    }
}
