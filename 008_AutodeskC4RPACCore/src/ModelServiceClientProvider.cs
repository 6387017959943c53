/*
 * Both public builders share one path: look up the region's endpoint, rebuild its address, then
 * ask the shared proxy provider for a proxy. They differ only in the streamed flag.
 */
using System;
using Autodesk.Dorvanex;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Builds model service proxies for the region's endpoint in the cloud configuration.
    /// </summary>
    public class ModelServiceClientProvider : IModelServiceClientProvider
    {
        private readonly ICloudConfigClient _cloudConfigClient;

        public ModelServiceClientProvider(ICloudConfigClient cloudConfigClient)
        {
            _cloudConfigClient = cloudConfigClient;
        }

        public IClientProxy<IModelService> BuildBufferedClientProxy(string region) => Build(region, false);

        public IClientProxy<IModelService> BuildStreamedClientProxy(string region) => Build(region, true);

        private IClientProxy<IModelService> Build(string region, bool streamed)
        {
            var endpoint = _cloudConfigClient.GetModelServiceEndpoint(region);
            // A region with no configured endpoint yields null rather than an exception, so
            // callers have to check the result.
            if (endpoint == null)
            {
                return null;
            }
            // Only the scheme, host, port and path are carried into the address.
            var address = new UriStringBuilder(endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path).ToUri();
            return ProxyProvider.Instance.CreateClientProxy<IModelService>(address, streamed);
        }
    }
}
