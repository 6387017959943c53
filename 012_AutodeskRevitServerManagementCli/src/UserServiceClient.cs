/*
 * Fetches the current user's information with a single GET through the shared base-class send
 * path, after checking that the request is not null.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    ///     The user services client.
    /// </summary>
    internal class UserServiceClient : ServiceClientBase, IUserClient
    {
        /// <inheritdoc />
        public async Task<User> GetUserInformationAsync(IUserRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.IsNull(request, "request");
            // The URI and headers come from the request itself, such as UserRequest.
            return await CreateHttpGetTask<User>(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
