/*
 * Searches users through the service, either in one hub or across hubs. A one-hub search with
 * Count -1 runs an A360PageAggregator, which builds each page's request, sends it and appends that
 * page's users to one accumulated response until no next page is left. Any other Count sends the
 * request once. The across-hubs search first lists the caller's hubs with a hub client built from
 * this client's credentials, then runs the one-hub search for each non-personal hub in turn and
 * joins their users. Failures are logged together with the request and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.HubClient;
using Autodesk.Dorvanex.A360Client.Utilities;
using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex.A360Client.UserClient
{
    /// <summary>
    /// Searches users in one hub, or across the user's hubs.
    /// </summary>
    public class UserClient : ServiceClient, IUserClient
    {
        /// <summary>
        /// The credentials go to the base ServiceClient, which exposes them again as Credentials
        /// when the across-hubs search builds its hub client.
        /// </summary>
        public UserClient(A360Credentials credentials) : base(credentials)
        {
        }

        /// <summary>
        /// Searches users in the request's hub. As with projects, a Count of -1 joins every page.
        /// </summary>
        public async Task<SearchUsersResponse> SearchUsersAsync(SearchUsersRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.IsNull(request, "request");

            // -1 means fetch every page; any other Count is sent as a single request.
            if (request.Count == -1)
            {
                // The three lambdas send one page, build a page's request and merge a page into
                // the accumulated response. The first page is built from the original hub, query,
                // start and page size, and later pages from the absolute next-page link. The merge
                // returns true while the page still has a next link.
                var aggregator = new A360PageAggregator<SearchUsersRequest, SearchUsersResponse>(
                    async tempRequest => await SendAsync<SearchUsersResponse>(tempRequest, cancellationToken).ConfigureAwait(false),
                    (nextPageLink, start, maxCount) => nextPageLink == null
                        ? new SearchUsersRequest(request.AccessToken, request.Hub, request.Query, start, maxCount)
                        : new SearchUsersRequest(nextPageLink, request.AccessToken),
                    (cache, req, resp) =>
                    {
                        // A page with no users adds nothing, and the list is only created once a
                        // page has users, so a result with no users at all keeps a null list.
                        if (resp.searchedUsers != null)
                        {
                            if (cache.searchedUsers == null)
                            {
                                cache.searchedUsers = new List<SearchedUser>();
                            }
                            cache.searchedUsers.AddRange(resp.searchedUsers);
                        }
                        return resp.NextPage != null;
                    });

                try
                {
                    // The cancellation token reaches each page's send through the first lambda,
                    // not through FetchAll.
                    return await aggregator.FetchAll(request.StartIndex, request.MaxCountOnce).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // The failure is logged with the request's text, then rethrown with throw; so
                    // the caller still sees the original exception and its stack.
                    Log.Error(LogUtility.RequestToString(request, e, "A360ClientSDK"), e);
                    throw;
                }
            }

            // A single request returns the service's reply as it is.
            return await SendAsync<SearchUsersResponse>(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Searches users in each of the user's hubs but the personal ones, hub after hub.
        /// </summary>
        public async Task<SearchUsersAcrossHubsResponse> SearchUsersAcrossHubsAsync(SearchUsersAcrossHubsRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.IsNull(request, "request");
            // Starts empty and is returned as it is when the hub list is null.
            var result = new SearchUsersAcrossHubsResponse();

            try
            {
                IHubClient hubClient = A360ClientFactory.CreateHubClient(this.Credentials);
                // A custom hub endpoint replaces the default only when the request gives one.
                GetHubsRequest hubsRequest = request.GetHubEndPoint == null
                    ? new GetHubsRequest(request.AccessToken)
                    : new GetHubsRequest(request.AccessToken, request.GetHubEndPoint);
                GetHubsResponse hubsResult = await hubClient.GetHubsAsync(hubsRequest, cancellationToken).ConfigureAwait(false);

                if (hubsResult.Hubs == null)
                {
                    return result;
                }

                foreach (Hub hub in hubsResult.Hubs)
                {
                    // Personal hubs are skipped, so a caller with only personal hubs gets an empty
                    // result.
                    if (hub.Edition == HubEdition.Personal)
                    {
                        continue;
                    }

                    // The hub's site URL is preferred; when it is null, the address of the hub's
                    // first link is searched instead.
                    Uri siteUrl = hub.SiteUrl ?? new Uri(hub.Links[0].Href);
                    // Each hub goes through SearchUsersAsync with the request's Count, so -1 pages
                    // through all users of that hub; hubs are searched one after another, not in
                    // parallel.
                    var usersResult = await SearchUsersAsync(
                        new SearchUsersRequest(request.AccessToken, siteUrl, request.Query, request.StartIndex, request.Count),
                        cancellationToken).ConfigureAwait(false);
                    // A hub that returns no user list adds nothing.
                    if (usersResult.searchedUsers != null)
                    {
                        result.searchedUsers.AddRange(usersResult.searchedUsers);
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                // Any failure, whether listing hubs or searching any one hub, ends the whole
                // search, and users already gathered from earlier hubs are not returned.
                Log.Error(LogUtility.RequestToString(request, e, "A360ClientSDK"), e);
                throw;
            }
        }
    }
}
