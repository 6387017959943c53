/*
 * Declares the user searches, either within one hub or across the caller's hubs; both are
 * asynchronous and can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.A360Client.UserClient
{
    /// <summary>
    /// The user searches; <see cref="A360ClientFactory.CreateUserClient"/> resolves it.
    /// </summary>
    public interface IUserClient
    {
        Task<SearchUsersResponse> SearchUsersAsync(SearchUsersRequest request, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// UserClient implements this by running the one-hub search once for each non-personal hub.
        /// </summary>
        Task<SearchUsersAcrossHubsResponse> SearchUsersAcrossHubsAsync(SearchUsersAcrossHubsRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
