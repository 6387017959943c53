/*
 * Sends project, member, profile and project-list requests through the inherited SendAsync. When a
 * members or projects request has Count -1, it builds an A360PageAggregator from three delegates:
 * one sends a page, one builds the next request, and one merges each page into a cached response
 * and says whether to keep going. FetchAll starts from the caller's StartIndex and MaxCountOnce.
 * GetAggregatedProjectsAsync gets the hubs from a hub client and then calls GetProjectsAsync for
 * each non-personal hub, gathering every returned project into one response.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.HubClient;
using Autodesk.Dorvanex.A360Client.Utilities;
using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex.A360Client.ProjectClient
{
    /// <summary>
    ///     The Project Client.
    /// </summary>
    public class ProjectClient : ServiceClient, IProjectClient
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ProjectClient" /> class.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        public ProjectClient(A360Credentials credentials) : base(credentials) {
        }

        #region Services

        #region Project Members

        /// <summary>
        ///     Gets the members of specified project asynchronizely.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        ///     The response of the method GetMembersAsync.
        /// </returns>
        public async Task<GetMembersResponse> GetMembersAsync(GetMembersRequest request, CancellationToken cancellationToken = new CancellationToken()) {
            // Checked before request.Count is read, so a null request fails here and not with a
            // null dereference.
            Guard.IsNull(request, "request");

            // Count -1 means fetch every page; any other value sends the single request unchanged
            // (see the final return).
            if (request.Count == -1) {
                // The closure captures the caller's cancellationToken, so every page request
                // shares the same cancellation.
                A360PageAggregator<GetMembersRequest, GetMembersResponse>.SendRequestDelegate sendRequest =
                    async tempRequest =>
                        await this.SendAsync<GetMembersResponse>(tempRequest, cancellationToken).ConfigureAwait(false);

                // With no next-page link (the first page) the request is rebuilt from the original
                // hub, project, start and page size. After that, only the server's link and the
                // access token are used, so hub and project come from the link.
                A360PageAggregator<GetMembersRequest, GetMembersResponse>.RequestGeneratorDelegate generateRequest =
                    (nextPageLink, start, maxCount) => nextPageLink == null
                        ? new GetMembersRequest(request.AccessToken, request.Hub, request.ProjectId, start, maxCount)
                        : new GetMembersRequest(nextPageLink,
                                                request.AccessToken);

                // cache is the response being built up across pages; the return value tells the
                // aggregator whether to request another page.
                A360PageAggregator<GetMembersRequest, GetMembersResponse>.ResponseHandlerDelegate handler =
                    (cache, req, resp) => {
                        if (resp.Members != null) {
                            // The containers are created only once a page actually carries
                            // members, so they are not created when no page has any.
                            if (cache.Members == null) {
                                cache.Members = new Members();
                            }

                            Members members = cache.Members;
                            if (members.Profiles == null) {
                                members.Profiles = new List<User>();
                            }

                            if (members.Memberships == null) {
                                members.Memberships = new List<Membership>();
                            }

                            if (resp.Members != null) {
                                if (resp.Members.Profiles != null) {
                                    // AddRange appends in page order, so with pages of 2 and then
                                    // 1 profiles the cache ends with 3 profiles in the order they
                                    // arrived.
                                    members.Profiles.AddRange(resp.Members.Profiles);
                                }

                                if (resp.Members.Memberships != null) {
                                    members.Memberships.AddRange(resp.Members.Memberships);
                                }
                            }
                        }

                        // Paging stops on the first response without a NextPage link; when both
                        // pages of the example above return, the second has none, so the loop
                        // ends.
                        return resp.NextPage != null;
                    };

                A360PageAggregator<GetMembersRequest, GetMembersResponse> aggregator =
                    new A360PageAggregator<GetMembersRequest, GetMembersResponse>(sendRequest, generateRequest,
                                                                                  handler);

                try {
                    return await aggregator.FetchAll(request.StartIndex, request.MaxCountOnce).ConfigureAwait(
                        false);
                } catch (Exception e) {
                    // Failures during aggregation are logged with the original request and then
                    // rethrown with "throw;", which keeps the original stack trace.
                    Log.Error(LogUtility.RequestToString(request, e, "A360ClientSDK"), e);
                    throw;
                }
            }

            // This single-request path has no try/catch here, so its errors are not logged by this
            // method.
            return await this.SendAsync<GetMembersResponse>(request, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region GetProject

        /// <summary>
        ///     Gets project information asynchronizely.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        ///     The response of the method GetProjectAsync.
        /// </returns>
        public async Task<GetProjectResponse> GetProjectAsync(GetProjectRequest request, CancellationToken cancellationToken = new CancellationToken()) {
            // Single request with no paging or post-processing.
            return await this.SendAsync<GetProjectResponse>(request, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region GetUserProfile

        /// <summary>
        ///     Gets user's profile asynchronizely.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        ///     The response of the method GetUserProfileAsync.
        /// </returns>
        public async Task<GetUserProfileResponse> GetUserProfileAsync(GetUserProfileRequest request, CancellationToken cancellationToken = new CancellationToken()) {
            // Single request with no paging or post-processing.
            return await this.SendAsync<GetUserProfileResponse>(request, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #endregion

        #region Projects

        #region GetProjects

        /// <summary>
        /// Gets the projects asynchronizely.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The response of the method GetProjectsAsync.</returns>
        public async Task<GetProjectsResponse> GetProjectsAsync(GetProjectsRequest request, CancellationToken cancellationToken = new CancellationToken()) {
            // Same null check and Count -1 paging scheme as GetMembersAsync.
            Guard.IsNull(request, "request");

            if (request.Count == -1) {
                A360PageAggregator<GetProjectsRequest, GetProjectsResponse>.SendRequestDelegate sendRequest =
                    async tempRequest =>
                        await this.SendAsync<GetProjectsResponse>(tempRequest, cancellationToken).ConfigureAwait(false);

                // The first page is built from the hub with start and page size; later pages come
                // from the server's next-page link and the token.
                A360PageAggregator<GetProjectsRequest, GetProjectsResponse>.RequestGeneratorDelegate generateRequest =
                    (nextPageLink, start, maxCount) => nextPageLink == null
                        ? new GetProjectsRequest(request.AccessToken, request.Hub, start,
                                                 maxCount)
                        : new GetProjectsRequest(nextPageLink,
                                                 request.AccessToken);

                A360PageAggregator<GetProjectsRequest, GetProjectsResponse>.ResponseHandlerDelegate handler =
                    (cache, req, resp) => {
                        if (resp.Projects != null) {
                            if (cache.Projects == null) {
                                cache.Projects = new List<Project>();
                            }

                            foreach (Project project in resp.Projects) {
                                // Projects whose type is Unknown or Dynamic are left out here. The
                                // single-request path at the end does not filter, so the two paths
                                // can return different sets.
                                if (project.Type != ProjectType.Unknown && project.Type != ProjectType.Dynamic) {
                                    cache.Projects.Add(project);
                                }
                            }
                        }

                        // Keeps fetching while the server gives a NextPage link.
                        return resp.NextPage != null;
                    };

                A360PageAggregator<GetProjectsRequest, GetProjectsResponse> aggregator =
                    new A360PageAggregator<GetProjectsRequest, GetProjectsResponse>(sendRequest, generateRequest,
                                                                                    handler);

                try {
                    return await aggregator.FetchAll(request.StartIndex, request.MaxCountOnce).ConfigureAwait(
                        false);
                } catch (Exception e) {
                    // Logged and rethrown unchanged, as in GetMembersAsync.
                    Log.Error(LogUtility.RequestToString(request, e, "A360ClientSDK"), e);
                    throw;
                }
            }

            // Count other than -1: one page, returned exactly as the server sent it.
            return await this.SendAsync<GetProjectsResponse>(request, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region Aggregated Projects

        /// <summary>
        /// Gets all the projects for all visible hubs asynchronizely.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The response of the method GetAggregatedProjectsAsync.</returns>
        public async Task<GetAggregatedProjectsResponse> GetAggregatedProjectsAsync(GetAggregatedProjectsRequest request, CancellationToken cancellationToken = new CancellationToken()) {
            // Returned as-is, with no projects added, when the hub listing has no hubs.
            GetAggregatedProjectsResponse result = new GetAggregatedProjectsResponse();

            try {
                IHubClient hubClient = A360ClientFactory.CreateHubClient(this.Credentials);
                // The hub request uses the custom endpoint only when the caller supplied one;
                // otherwise the two-argument constructor is used.
                GetHubsRequest hubsRequest = request.GetHubEndPoint == null
                    ? new GetHubsRequest(request.AccessToken, null)
                        : new GetHubsRequest(request.AccessToken, request.GetHubEndPoint, null);

                GetHubsResponse hubsResult = await hubClient.GetHubsAsync(hubsRequest).ConfigureAwait(false);

                // A null hub list ends the call early with the empty result instead of failing in
                // the loop.
                if (hubsResult.Hubs == null) {
                    return result;
                }

                foreach (Hub hub in hubsResult.Hubs) {
                    // Personal hubs are skipped, so their projects never appear in the aggregate.
                    if (hub.Edition == HubEdition.Personal) {
                        continue;
                    }

                    Uri siteUrl = hub.SiteUrl;
                    // When a hub has no SiteUrl, the Href of its first link is used. This relies
                    // on Links having at least one entry.
                    if (null == siteUrl) {
                        siteUrl = new Uri(hub.Links[0].Href);
                    }

                    // 0 and -1 sit in the positions the page generator fills with start and page
                    // size. The call goes through GetProjectsAsync, so its paging and type filter
                    // apply when the request's Count is -1.
                    GetProjectsRequest projectsRequest = new GetProjectsRequest(request.AccessToken, siteUrl, 0, -1);

                    GetProjectsResponse projectsResult =
                        await this.GetProjectsAsync(projectsRequest).ConfigureAwait(false);

                    // Hubs that return no project list add nothing, and the loop moves on to the
                    // next hub.
                    if (projectsResult.Projects == null) {
                        continue;
                    }

                    foreach (Project project in projectsResult.Projects) {
                        // Projects are appended hub by hub, in the order the hubs were listed.
                        result.Projects.Add(project);
                    }
                }

                return result;
            } catch (Exception e) {
                // Any failure in the hub or project calls is logged against the aggregate request
                // and rethrown, so projects gathered before the failure are not returned.
                Log.Error(LogUtility.RequestToString(request, e, "A360ClientSDK"), e);
                throw;
            }
        }

        #endregion

        #endregion
    }
}
