using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net;
using Autodesk.C4R.Client.FeatureFlags.Model;
using Autodesk.C4R.Client.FeatureFlags.Model.Marshal;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.C4R.Client.FeatureFlags
{
    /// <summary>
    /// Client for the C4R Feature Flags service. Service used to query whether specific features
    /// are enabled.
    /// </summary>
    internal class FeatureFlagsClient : RestServiceClientBase, IFeatureFlagsClient
    {
        /// <summary>
        /// Adds only the endpoint and marshallers to the common client base.
        /// </summary>
        public FeatureFlagsClient(IWebServiceClientConfig config, IWebServiceCredentials credentials,
                               IWebServiceRequestSigner signer, string contextTenant, string consumerSource)
            : base(config, credentials, signer, contextTenant, consumerSource) { }

        /// <summary>
        /// Service that queries the list of enabled features for this client.
        /// </summary>
        /// <param name="request">Config request: Expects a namespace, the feature name within the namespace.</param>
        /// <param name="cancellationToken">Optional: Cancel the running service request.</param>
        /// <returns>
        /// Service Response indicating whether the specified feature is enabled or not.
        /// </returns>
        public async Task<FeatureFlagsEnabledResponse> IsEnabledAsync(FeatureFlagsEnabledRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // New marshallers per call, so no marshalling state is shared between concurrent
            // queries.
            var marshaller = new FeatureFlagsEnabledRequestMarshaller();
            var responseMarshaller = new FeatureFlagsEnabledResponseMarshaller();
            // The continuation does not return to the caller's synchronization context.
            var response = await InvokeAsync(request, marshaller, responseMarshaller, cancellationToken).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Used when the configuration gives no endpoint.
        /// </summary>
        protected override Uri GetDefaultEndpoint()
        {
            return new Uri("https://skyscraper.services.example/");
        }
    }
}
