using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client
{

    /// <summary>
    ///     Interface to user services client.
    /// </summary>
    public interface IUserClient
    {
        /// <summary>
        ///     Get current user information.
        /// </summary>
        /// <param name="request">user request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the user</returns>
        Task<User> GetUserInformationAsync(IUserRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
