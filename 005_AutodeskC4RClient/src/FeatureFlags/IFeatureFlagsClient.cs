using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Net;
using Autodesk.C4R.Client.FeatureFlags.Model;

namespace Autodesk.C4R.Client.FeatureFlags
{
    /// <summary>
    /// This interface defines an asynchronous client to the Feature Flags service.
    /// </summary>
    public interface IFeatureFlagsClient : IWebServiceClient, IDisposable
    {
        /// <summary>
        /// Determines whether the feature flag named in the specified request is enabled.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>The response object is an asynchronous operation of the specified type.</returns>
        Task<FeatureFlagsEnabledResponse> IsEnabledAsync(FeatureFlagsEnabledRequest request,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
