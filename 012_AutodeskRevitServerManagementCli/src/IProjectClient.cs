using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    ///     Interface to all project client operations
    /// </summary>
    public interface IProjectClient
    {
        /// <summary>
        ///     Add new project to the Server
        /// </summary>
        /// <param name="request">Project request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the new added Project</returns>
        Task<Project> Add(IRequest request, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        ///     Get all the projects which matches to the request
        /// </summary>
        /// <param name="request">Project attributes to match</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the Projects</returns>
        Task<IEnumerable<Project>> GetAll(GetAllProjectsRequest request, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        ///     Get single project
        /// </summary>
        /// <param name="request"> 'ProjectName' and 'If-Modified-Since' 'RequestHeader' (optional) with DateTime value 
        ///     If the requested project is modified after this DateTime stamp then only data is returned else server returns
        ///     'HttpStatus.NotModified'</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The requested Project data. It will also contain all the valid project paths as a string array</returns>
        Task<Project> Get(IRequest request, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        ///     Update project with new data
        /// </summary>
        /// <param name="request">Project request data</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Data of the updated Project</returns>
        Task<Project> Update(IRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
