/*
 * Project operations against the management service, each checking its request and then calling
 * the base class helper for the matching HTTP verb. Add posts the request's project as the body,
 * Update puts it, and the two reads use GET. Unlike the model client, it keeps no change marks
 * between calls.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client;

internal class ProjectServiceClient : ServiceClientBase, IProjectClient
{
    /// <summary>
    /// Only the request itself is checked. An empty ProjectVersions set is passed on to the URI
    /// builder unchanged.
    /// </summary>
    public async Task<IEnumerable<Project>> GetAll(GetAllProjectsRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));

        return await CreateHttpGetTask<IEnumerable<Project>>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The id is not checked, because a new project is sent with whatever Project holds.
    /// </summary>
    public async Task<Project> Add(IRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsNull(request.Project.Name, "request.Project.Name");
        Guard.IsNull(request.Project.Version, "request.Project.Version");

        return await CreateHttpPostTask<Project>(request, request.Project, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Project> Get(IRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsEmptyGuid(request.Project.Id, "request.Project.Id");

        return await CreateHttpGetTask<Project>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The version must be defined, and the whole project object is sent as the body.
    /// </summary>
    public async Task<Project> Update(IRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsEmptyGuid(request.Project.Id, "request.Project.Id");
        Guard.IsVersionUndefined(request.Project.Version, "request.Project.Version");

        return await CreateHttpPutTask<Project>(request, request.Project, cancellationToken).ConfigureAwait(false);
    }
}
