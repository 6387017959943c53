/*
 * Searches users in one hub and parses one page of results. The public constructor validates the
 * query and paging values, and `GetEndpoint` builds the URL from the configured search path and
 * query format. The internal constructor takes a complete Uri, such as a response's `NextPage`,
 * and `GetEndpoint` then returns that Uri unchanged. `MarshalResponse` maps each returned item's
 * `Owner` into `searchedUsers` and reads a next-page link only when that page had users.
 */
using Autodesk.Dorvanex.A360Client.Configuration;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.Utilities;
using Autodesk.Dorvanex.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace Autodesk.Dorvanex.A360Client.UserClient
{
    /// <summary>
    /// Service to search users in an A360 hub.
    /// </summary>
    public class SearchUsersRequest:ServiceRequest,IPageableRequest
    {
        public SearchUsersRequest(string accessToken, Uri hub, string query, int startIndex = 0, int count = -1)
            : base(accessToken,hub)
        {
            Http.Guard.IsNullOrWhiteSpace(query, "query");
            Http.Guard.NegativeValue(startIndex, "startIndex");
            Guard.LessThan(count, -1, "count");

            Query = query;
            StartIndex = startIndex;
            Count = count;
            // Only this constructor sets `MaxCountOnce`; the fixed-endpoint constructor leaves it
            // at 0 and leaves `Query` unset.
            MaxCountOnce = -1;
        }

        public string Query { get; set; }
        public int StartIndex { get; set; }
        public int Count { get; set; }
        public int MaxCountOnce { get; set; }

        /// <summary>
        /// Specify full Uri here to deal with NextPage situation.
        /// </summary>
        /// <param name="fixedEndpoint"></param>
        internal SearchUsersRequest(Uri fixedEndpoint, string accessToken) : base(accessToken)
        {
            FixedEndpoint = fixedEndpoint;
        }

        private Uri FixedEndpoint { get; set; }
        internal override Uri GetEndpoint()
        {
            // A fixed endpoint wins, so `Query`, `StartIndex` and `Count` are ignored once it is
            // set.
            if(FixedEndpoint!=null)
            {
                return FixedEndpoint;
            }
            var u = GetUriStringBuilder();
            u.Path = A360ClientConfigurator.Section.SearchUsersRestAPI.Path;
            // The format arguments are, in order, the encoded query, `StartIndex` and `Count`;
            // URL-encoding turns a query such as "john doe" into "john+doe" so spaces and
            // ampersands cannot break the query string.
            var q = string.Format(A360ClientConfigurator.Section.SearchUsersRestAPI.Query, HttpUtility.UrlEncode(Query), StartIndex, Count);
            u.Query = q;
            return u.ToUri();
        }
    }

    public class SearchUsersResponse : ServiceResponse,IPageableResponse
    {
        public Uri NextPage { get; set; }
        public List<SearchedUser> searchedUsers { get; set; }

        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);
            var result = handleResult<List<JsonPathWrapper>, SuccessToObjectsJsonPath>(response);
            // A null result returns early and leaves both `searchedUsers` and `NextPage` null.
            if (result == null)
            {
                return;
            }
            searchedUsers = result.Select(x => x.Owner).ToList();
            // An empty page leaves `NextPage` null, which is what ends the paging.
            if (searchedUsers != null && searchedUsers.Count > 0)
            {
                NextPage = this.FetchNextPageLink(response);
            }
        }

        /// <summary>
        /// Matches the JSON items, each of which nests the user under an `Owner` property.
        /// </summary>
        class JsonPathWrapper
        {
            public SearchedUser Owner { get; set; }
        }
    }
}
