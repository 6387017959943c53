using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net {
    /// <summary>
    /// An implementation of IWebServiceRequestSigner that performs
    /// no real work when used to sign a request.
    /// </summary>
    public class NullRequestSigner : IWebServiceRequestSigner {
        /// <summary>
        /// Performs no work and returns a completed Task instance.
        /// </summary>
        /// <param name="data">The metadata of the request to sign.</param>
        public Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials) {
            // Task.FromResult(0) gives an already completed task, so awaiting callers go on at
            // once and the request is left unsigned. The arguments are never read, so null values
            // are accepted.
            return Task.FromResult(0);
        }
    }
}
