/*
 * Declares the project calls as asynchronous request and response pairs: a project's members, a
 * single project, a user's profile, a page of projects and an aggregated list of projects. Each
 * call takes its own request type and returns its own response type. An optional cancellation
 * token can stop it, and when left out it defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.A360Client.ProjectClient
{
    /// <summary>
    /// The project, member and profile calls; <see cref="A360ClientFactory.CreateProjectClient"/> resolves it.
    /// </summary>
    public interface IProjectClient
    {
        Task<GetMembersResponse> GetMembersAsync(GetMembersRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<GetProjectResponse> GetProjectAsync(GetProjectRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<GetUserProfileResponse> GetUserProfileAsync(GetUserProfileRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<GetProjectsResponse> GetProjectsAsync(GetProjectsRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<GetAggregatedProjectsResponse> GetAggregatedProjectsAsync(GetAggregatedProjectsRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
