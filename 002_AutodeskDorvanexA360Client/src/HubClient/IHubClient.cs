/*
 * Declares the hub calls as asynchronous request and response pairs: listing the caller's hubs,
 * and enabling or checking the Skyscraper extension. Each call also takes an optional cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.A360Client.HubClient
{
    /// <summary>
    /// The hub calls; <see cref="A360ClientFactory.CreateHubClient"/> resolves it.
    /// </summary>
    public interface IHubClient
    {
        /// <summary>
        /// UserClient uses this call to find the hubs it searches across.
        /// </summary>
        Task<GetHubsResponse> GetHubsAsync(GetHubsRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<EnableSkyscraperExtensionResponse> EnableSkyscraperExtensionAsync(EnableSkyscraperExtensionRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<CheckSkyscraperExtensionResponse> CheckSkyscraperExtensionAsync(CheckSkyscraperExtensionRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
