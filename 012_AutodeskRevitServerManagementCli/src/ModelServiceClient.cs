/*
 * Model operations against the management service, each checking its request before calling the
 * shared HTTP helpers of the base class. The client keeps two sets of ids. Every write (Delete,
 * Rename, Recover, RelinquishUsers) marks its project and model before sending. The next read of
 * that project's model list, or of that model, removes the mark and passes the result as a flag to
 * the base GET. The marks live in the client instance, so they only link calls made on the same
 * client.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client;

internal class ModelServiceClient : ServiceClientBase, IModelClient
{
    /// <summary>
    /// Project ids whose model list changed through this client and has not been read since.
    /// </summary>
    private readonly HashSet<Guid> _dirtyProjects = new HashSet<Guid>();
    /// <summary>
    /// Model ids changed through this client and not read since.
    /// </summary>
    private readonly HashSet<Guid> _dirtyModels = new HashSet<Guid>();

    public async Task<IEnumerable<Model>> GetAll(IModelRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsEmptyGuid(request.Project.Id, "request.Project.Id");

        // Remove returns true only if the id was marked, and it clears the mark. For example,
        // after Delete on project P, the first GetAll for P passes true and a second GetAll passes
        // false.
        return await CreateHttpGetTask<IEnumerable<Model>>(request, cancellationToken,
            _dirtyProjects.Remove(request.Project.Id)).ConfigureAwait(false);
    }

    public async Task<Model> Get(IModelRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsEmptyGuid(request.Project.Id, "request.Project.Id");
        Guard.IsNull(request.Model, "request.Model");
        Guard.IsEmptyGuid(request.Model.Id, "request.Model.Id");

        // Uses the model mark, not the project mark. So after a Rename, a Get of the model and a
        // GetAll of its project each see true once.
        return await CreateHttpGetTask<Model>(request, cancellationToken,
            _dirtyModels.Remove(request.Model.Id)).ConfigureAwait(false);
    }

    public async Task<HttpResponseMessage> Delete(IModelRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsEmptyGuid(request.Project.Id, "request.Project.Id");
        Guard.IsNull(request.Model, "request.Model");
        Guard.IsEmptyGuid(request.Model.Id, "request.Model.Id");

        // Marks are set before the request is sent, so they stay in place even if the request
        // fails.
        _dirtyProjects.Add(request.Project.Id);
        _dirtyModels.Add(request.Model.Id);

        return await CreateHttpDeleteTask(request, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Model> Rename(IModelRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsEmptyGuid(request.Project.Id, "request.Project.Id");
        Guard.IsNull(request.Model, "request.Model");
        Guard.IsEmptyGuid(request.Model.Id, "request.Model.Id");
        Guard.IsNullOrWhiteSpace(request.Model.Name, "request.Model.Name");

        // The body carries only the new name, not the whole request model.
        var body = new Model
        {
            Name = request.Model.Name
        };

        _dirtyProjects.Add(request.Project.Id);
        _dirtyModels.Add(request.Model.Id);

        return await CreateHttpPutTask<Model>(request, body, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Model> Recover(IModelRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsEmptyGuid(request.Project.Id, "request.Project.Id");
        Guard.IsNull(request.Model, "request.Model");
        Guard.IsEmptyGuid(request.Model.Id, "request.Model.Id");

        // Name is not checked here, so a null name is sent as it is. DeletedTime is set to the
        // current UTC time.
        var body = new Model
        {
            Name = request.Model.Name,
            DeletedTime = DateTime.UtcNow
        };

        _dirtyProjects.Add(request.Project.Id);
        _dirtyModels.Add(request.Model.Id);

        return await CreateHttpPutTask<Model>(request, body, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Model> RelinquishUsers(IModelRequest request, CancellationToken cancellationToken = default)
    {
        Guard.IsNull(request, nameof(request));
        Guard.IsNull(request.Project, "request.Project");
        Guard.IsEmptyGuid(request.Project.Id, "request.Project.Id");
        Guard.IsNull(request.Model, "request.Model");
        Guard.IsEmptyGuid(request.Model.Id, "request.Model.Id");
        Guard.IsNull(request.Model.Users, "request.Model.Users");

        // The body holds only the user list, which must not be null.
        var body = new Model
        {
            Users = request.Model.Users
        };

        _dirtyProjects.Add(request.Project.Id);
        _dirtyModels.Add(request.Model.Id);

        return await CreateHttpPutTask<Model>(request, body, cancellationToken).ConfigureAwait(false);
    }
}
