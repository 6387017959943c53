using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    ///     Interface to model services client.
    /// </summary>
    public interface IModelClient
    {
        /// <summary>
        ///     Get a model for all client execution actions.
        /// </summary>
        /// <param name="request">model request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the model</returns>
        Task<IEnumerable<Model>> GetAll(IModelRequest request, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Get a model for all client execution actions.
        /// </summary>
        /// <param name="request">model request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the model</returns>
        Task<Model> Get(IModelRequest request, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Delete a model for all client execution actions.
        /// </summary>
        /// <param name="request">model request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the model</returns>
        Task<HttpResponseMessage> Delete(IModelRequest request, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Rename a model for all client execution actions.
        /// </summary>
        /// <param name="request">model request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the model</returns>
        Task<Model> Rename(IModelRequest request, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Recover a model for all client execution actions.
        /// </summary>
        /// <param name="request">model request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the model</returns>
        Task<Model> Recover(IModelRequest request, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        ///     Clear checked out users for a model.
        /// </summary>
        /// <param name="request">model request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the model</returns>
        Task<Model> RelinquishUsers(IModelRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
