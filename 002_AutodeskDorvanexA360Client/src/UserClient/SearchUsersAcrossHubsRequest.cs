/*
 * Defines a request and response pair for searching users across hubs. The request requires a
 * non-blank query and carries an optional hub endpoint plus paging values. The response keeps the
 * matched users in a list that starts empty and is emptied again when error handling runs.
 */
using System;
using System.Collections.Generic;
using Autodesk.Dorvanex.A360Client.Configuration;
using Autodesk.Dorvanex.Http;
using Newtonsoft.Json;
using Autodesk.Dorvanex.A360Client.Utilities;
using Autodesk.Dorvanex.A360Client.UserClient;
using Autodesk.Dorvanex.A360Client.DTO;
using Newtonsoft.Json.Linq;

namespace Autodesk.Dorvanex.A360Client.UserClient
{
    public class SearchUsersAcrossHubsRequest : AggregatedServiceRequest
    {
        /// <summary>
        /// Paging defaults to a start of 0 and 50 items, and this constructor does not range-check
        /// either value.
        /// </summary>
        public SearchUsersAcrossHubsRequest(string accessToken, string query, Uri endpoint = null, int startIndex = 0, int count = 50)
            : base(accessToken)
        {
            // The query is checked before any property is assigned.
            Http.Guard.IsNullOrWhiteSpace(query, "query");

            Query = query;
            GetHubEndPoint = endpoint;
            StartIndex = startIndex;
            Count = count;
        }

        public string Query { get; set; }
        public int StartIndex { get; set; }
        public int Count { get; set; }
    }

    public class SearchUsersAcrossHubsResponse : AggregatedServiceResponse
    {
        public SearchUsersAcrossHubsResponse()
        {
            // Creating the list here means a new response has an empty list rather than null.
            searchedUsers = new List<SearchedUser>();
        }

        internal override void ProcessErrorResponse(ServiceRequest request, ServiceResponse response)
        {
            base.ProcessErrorResponse(request, response);
            // Runs after the base error handling and drops any users already gathered, so an
            // errored response reports none.
            searchedUsers.Clear();
        }

        public List<SearchedUser> searchedUsers { get; set; }
    }
}
