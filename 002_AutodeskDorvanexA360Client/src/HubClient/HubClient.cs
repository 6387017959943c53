using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.A360Client.Configuration;
using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex.A360Client.HubClient
{
    /// <summary>
    /// All the public APIs to maniuplate A360 sites and hubs.
    /// </summary>
    public class HubClient : ServiceClient, IHubClient
    {
        #region Constructors

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="credentials">credentials</param>
        public HubClient(A360Credentials credentials)
            : base(credentials)
        {
        }

        #endregion Constructors

        #region Public API

        /// <summary>
        /// Get the sites and the hubs within each site for the current authorization  token. The sites and hubs are retrieved in two requests. 
        /// </summary>
        /// <param name="request">A GetHubsRequest.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>GetHubsResponse</returns>
        /// <exception cref="A360ClientSDKException">Thrown when there is an error from the service or determined by the sdk.</exception>
        public async Task<GetHubsResponse> GetHubsAsync(GetHubsRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) lets the continuation run on a thread-pool thread instead of
            // the caller's captured context, so a caller that blocks on the task from a UI or
            // ASP.NET thread does not deadlock. The same applies to the two calls below.
            return await SendAsync<GetHubsResponse>(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }


        /// <summary>
        /// Enable Skyscraper extension for All Open Reality during Beta
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>enableSkyscraperExtensionResonse</returns>
        /// <exception cref="A360ClientSDKException">Thrown when there is an error from the service or determined by the sdk.</exception>
        public async Task<EnableSkyscraperExtensionResponse> EnableSkyscraperExtensionAsync(EnableSkyscraperExtensionRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The request goes through the shared ServiceClient pipeline, so errors from the
            // service or the SDK surface as A360ClientSDKException rather than as a failed
            // response object.
            return await SendAsync<EnableSkyscraperExtensionResponse>(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        /// <summary>
        /// Check Skyscrapper extension is enabled or not
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>checkSkyscraperExtensionResponse</returns>
        /// <exception cref="A360ClientSDKException">Thrown when there is an error from the service or determined by the sdk.</exception>
        public async Task<CheckSkyscraperExtensionResponse> CheckSkyscraperExtensionAsync(CheckSkyscraperExtensionRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The result only reports the extension state and changes nothing, so repeating the
            // call has no side effects on this side.
            return await SendAsync<CheckSkyscraperExtensionResponse>(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion Public API
    }
}
