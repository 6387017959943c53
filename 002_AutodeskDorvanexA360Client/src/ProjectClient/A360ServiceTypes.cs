using Autodesk.Dorvanex.A360Client.Configuration;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.Utilities;
using Autodesk.Dorvanex.Http;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Autodesk.Dorvanex.A360Client.ProjectClient
{
    /// <summary>
    /// GetMembersRequest is the service request object to fetch user's members from a given project in A360, 
    /// all input should be passed with this service request object to A360 ProjectClient API
    /// </summary>
    public class GetMembersRequest : ServiceRequest, IPageableRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetMembersRequest"/> class.
        /// </summary>
        /// <param name="accessToken">The access token that used to authenticate the user.</param>
        /// <param name="hub">The A360 Hub endpoint from Hub service.</param>
        /// <param name="projectId">The project id in A360.</param>
        /// <param name="startIndex">The start index to fetch projects.</param>
        /// <param name="count">The total count to fetch projects.</param>
        public GetMembersRequest(string accessToken, Uri hub, string projectId, int startIndex = 0, int count = -1) :
            base(accessToken, hub)
        {
            // Checks run before any assignment, so an invalid argument throws before the request
            // holds partial state.
            Autodesk.Dorvanex.Http.Guard.IsNullOrWhiteSpace(projectId, "projectId");
            Autodesk.Dorvanex.Http.Guard.NegativeValue(startIndex, "startIndex");
            // Count may be -1 but nothing lower; -1 is the default passed when the caller gives no
            // count, and it is formatted into the query unchanged.
            Guard.LessThan(count, -1, "count");
            ProjectId = projectId;
            StartIndex = startIndex;
            Count = count;
            // Set to -1 here; the shown code never reads it, so its meaning rests on whatever
            // paging logic consumes the request.
            MaxCountOnce = -1;
        }

        /// <summary>
        /// Internal constructor that generate specified endpoint for Mock Server.
        /// </summary>
        /// <param name="fixedEndpoint">The fixed endpoint in Mock Server.</param>
        /// <param name="accessToken">The access token that used to authenticate the user.</param>
        internal GetMembersRequest(Uri fixedEndpoint, string accessToken) :
            base(accessToken)
        {
            FixedEndpoint = fixedEndpoint;
        }

        /// <summary>
        /// Gets or sets the project id in A360.
        /// </summary>
        /// <value>The project id.</value>
        public string ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the start index to fetch projects.
        /// </summary>
        /// <value>The start index.</value>
        public int StartIndex { get; set; }

        /// <summary>
        /// Gets or sets the max count to fetch once.
        /// </summary>
        /// <value>The max count once.</value>
        public int MaxCountOnce { get; set; }

        /// <summary>
        /// Gets or sets the total count to fetch projects.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the fixed endpoint.
        /// </summary>
        /// <value>The fixed endpoint.</value>
        private Uri FixedEndpoint { get; set; }

        /// <summary>
        /// Gets the endpoint.
        /// </summary>
        /// <returns>Uri.</returns>
        internal override Uri GetEndpoint()
        {
            // A fixed endpoint wins over configuration, so the configured path and query are
            // ignored whenever one was supplied.
            if (FixedEndpoint != null)
            {
                return FixedEndpoint;
            }
            UriStringBuilder uriBuilder = GetUriStringBuilder();
            // The project id is inserted into the path as given, without escaping, so it must
            // already be valid in a URI path. For example, a Path of "projects/{0}/members" with
            // id "p1" gives "projects/p1/members".
            uriBuilder.Path = string.Format(A360ClientConfigurator.Section.GetProjectMembersRestAPI.Path, ProjectId);
            // With a Query of "start={0}&count={1}", StartIndex 20 and Count -1 give
            // "start=20&count=-1".
            uriBuilder.Query = string.Format(A360ClientConfigurator.Section.GetProjectMembersRestAPI.Query, StartIndex, Count);
            return uriBuilder.ToUri();
        }
    }

    /// <summary>
    /// GetMemberResponse is the service response object to fetch user's members from a given project in A360.
    /// </summary>
    public class GetMembersResponse : ServiceResponse, IPageableResponse
    {
        /// <summary>
        ///   Gets or sets the next page that contains additional members.
        /// </summary>
        public Uri NextPage { get; set; }

        /// <summary>
        /// Marshals the response content to concrete object.
        /// </summary>
        /// <param name="response">The http response.</param>
        internal override void MarshalResponse(HttpResponseMessage response)
        {
            // The base call runs first, so any failure it raises stops before the body is parsed.
            base.MarshalResponse(response);
            Members = handleResult<Members, SuccessToBodyJsonPath>(response);
            //try fetch next page anchor
            if (Members != null && Members.Profiles != null && Members.Profiles.Count > 0)
            {
                NextPage = FetchNextPageLink(response);
            }
        }

        /// <summary>
        /// Generates A360 exception to surface.
        /// </summary>
        /// <param name="error">The error detail for service return.</param>
        /// <returns>A360ClientSDKException instance.</returns>
        internal override A360ClientSDKException GenerateA360Exception(A360Error error)
        {
            // A missing object surfaces as ProjectNotFound because the member lookup is scoped to
            // a project. Any other error id falls through to the base mapping.
            if (error != null && error.Id == ErrorId.MESSAGE_NO_SUCH_OBJECT)
            {
                return new A360ClientSDKException(ErrorCode.ProjectNotFound, error.Message);
            }
            return base.GenerateA360Exception(error);
        }

        /// <summary>
        /// Gets or sets the members.
        /// </summary>
        /// <value>The members.</value>
        public Members Members { get; set; }
    }

    /// <summary>
    /// GetProjectRequest is the service request object to get a valid project from A360, 
    /// all input should be passed with this service request object to A360 ProjectClient API
    /// </summary>
    public class GetProjectRequest : ServiceRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetProjectRequest"/> class.
        /// </summary>
        /// <param name="accessToken">The access token that used to authenticate the user.</param>
        /// <param name="hub">The A360 Hub endpoint from Hub service.</param>
        /// <param name="projectId">The project id in A360.</param>
        public GetProjectRequest(string accessToken, Uri hub, string projectId) :
            base(accessToken, hub)
        {
            // The id is formatted into the query unescaped, so a blank id is rejected here instead
            // of producing a query with an empty value.
            Autodesk.Dorvanex.Http.Guard.IsNullOrWhiteSpace(projectId, "projectId");
            ProjectId = projectId;
        }

        /// <summary>
        /// Gets or sets the project id in A360.
        /// </summary>
        /// <value>The project id.</value>
        public string ProjectId { get; set; }

        /// <summary>
        /// Gets the endpoint.
        /// </summary>
        /// <returns>Uri.</returns>
        internal override Uri GetEndpoint()
        {
            UriStringBuilder uriBuilder = GetUriStringBuilder();
            uriBuilder.Path = A360ClientConfigurator.Section.GetProjectRestAPI.Path;
            uriBuilder.Query = string.Format(A360ClientConfigurator.Section.GetProjectRestAPI.Query, ProjectId);
            return uriBuilder.ToUri();
        }
    }

    /// <summary>
    /// GetProjectResponse is the service response object to what returned from A360 project service.
    /// </summary>
    public class GetProjectResponse : ServiceResponse
    {
        /// <summary>
        /// Marshals the response content to concrete object.
        /// </summary>
        /// <param name="response">The http response.</param>
        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);
            Project = handleResult<Project, SuccessToBodyJsonPath>(response);
            // A reply that parses but has no id is treated the same as a missing project, so
            // callers never receive a Project with a null Id from this response.
            if (Project == null || Project.Id == null)
            {
                string errorMsg = "Project not accessible in A360.";
                throw new A360ClientSDKException(ErrorCode.ProjectNotFound, errorMsg);
            }   
        }

        /// <summary>
        /// Generates A360 exception to surface.
        /// </summary>
        /// <param name="error">The error detail for service return.</param>
        /// <returns>A360ClientSDKException instance.</returns>
        internal override A360ClientSDKException GenerateA360Exception(A360Error error)
        {
            if (error != null && error.Id == ErrorId.MESSAGE_NO_SUCH_OBJECT)
            {
                // Unlike the members response, this passes the full error text (id, message, key
                // and parameters) rather than Message alone.
                return new A360ClientSDKException(ErrorCode.ProjectNotFound, error.ToString());
            }
            return base.GenerateA360Exception(error);
        }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>The project.</value>
        public Project Project { get; set; }
    }

    /// <summary>
    ///  GetAggregatedProjectsRequest is the service request object to fetch projects across multiple A360 hubs for a given user,
    ///  all input should be passed with this service request object to A360 ProjectClient API
    /// </summary>
    public class GetAggregatedProjectsRequest : AggregatedServiceRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetAggregatedProjectsRequest"/> class.
        /// </summary>
        /// <param name="traceId">A token that used to authenticate the user and confirm that user is exact the one he or she claims to be.</param>
        /// <param name="hubRegistryUri">The specified A360 hubs service endpoint. If you do not specify the Hub parameter, this client will query all A360 Hubs of the end user.</param>
        public GetAggregatedProjectsRequest(string traceId, Uri hubRegistryUri = null) : base(traceId)
        {
            // Null is allowed; per the parameter's own description, it means all hubs of the user
            // are queried.
            GetHubEndPoint = hubRegistryUri;
        }
    }

    /// <summary>
    ///  GetAggregatedProjectsResponse is the service response object to what returned from A360 project service.
    /// </summary>
    public class GetAggregatedProjectsResponse : AggregatedServiceResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetAggregatedProjectsResponse"/> class.
        /// </summary>
        public GetAggregatedProjectsResponse()
        {
            // Starts with an empty list so callers can enumerate it without a null check.
            Projects = new List<Project>();
        }

        /// <summary>
        /// Processes the error response.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        internal override void ProcessErrorResponse(ServiceRequest request, ServiceResponse response)
        {
            base.ProcessErrorResponse(request, response);
            // On an error, projects gathered from earlier hubs are discarded, so the result is
            // never a partial list.
            Projects.Clear();
        }

        /// <summary>
        /// Gets or sets the A360 projects for the given user.
        /// </summary>
        public IList<Project> Projects { get; set; }
    }

    /// <summary>
    /// GetProjectsRequest is the service request object to fetch user's projects in A360, 
    /// all input should be passed with this service request object to A360 ProjectClient API
    /// </summary>
    public class GetProjectsRequest : ServiceRequest, IPageableRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetProjectsRequest"/> class.
        /// </summary>
        /// <param name="accessToken">The access token that used to authenticate the user.</param>
        /// <param name="hub">The A360 Hub endpoint from Hub service.</param>
        /// <param name="startIndex">The start index to fetch projects.</param>
        /// <param name="count">The total count to fetch projects.</param>
        public GetProjectsRequest(string accessToken, Uri hub, int startIndex = 0, int count = -1) :
            base(accessToken, hub)
        {
            // Only the range is checked here; there is no id to validate for the projects listing.
            Autodesk.Dorvanex.Http.Guard.NegativeValue(startIndex, "startIndex");
            Guard.LessThan(count, -1, "count");
            StartIndex = startIndex;
            Count = count;
            MaxCountOnce = -1;
        }

        /// <summary>
        /// Internal constructor that generate specified endpoint for Mock Server.
        /// </summary>
        /// <param name="fixedEndpoint">The fixed endpoint in Mock Server.</param>
        /// <param name="accessToken">The access token that used to authenticate the user.</param>
        internal GetProjectsRequest(Uri fixedEndpoint, string accessToken) :
            base(accessToken)
        {
            FixedEndpoint = fixedEndpoint;
        }

        /// <summary>
        /// Gets or sets the start index to fetch projects.
        /// </summary>
        /// <value>The start index.</value>
        public int StartIndex { get; set; }

        /// <summary>
        /// Gets or sets the total count to fetch projects.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the max count to fetch once.
        /// </summary>
        /// <value>The max count once.</value>
        public int MaxCountOnce { get; set; }

        /// <summary>
        /// Gets or sets the fixed endpoint.
        /// </summary>
        /// <value>The fixed endpoint.</value>
        private Uri FixedEndpoint { get; set; }

        /// <summary>
        /// Gets the endpoint.
        /// </summary>
        /// <returns>Uri.</returns>
        internal override Uri GetEndpoint()
        {
            if (FixedEndpoint != null)
            {
                return FixedEndpoint;
            }
            UriStringBuilder uriBuilder = GetUriStringBuilder();
            uriBuilder.Path = A360ClientConfigurator.Section.GetProjectsRestAPI.Path;
            uriBuilder.Query = string.Format(A360ClientConfigurator.Section.GetProjectsRestAPI.Query, StartIndex, Count);
            return uriBuilder.ToUri();
        }
    }

    /// <summary>
    /// GetProjectsResponse is the service response object to fetch user's projects in A360.
    /// </summary>
    public class GetProjectsResponse : ServiceResponse, IPageableResponse
    {
        /// <summary>
        ///   Gets or sets the next page that contains additional projects.
        /// </summary>
        public Uri NextPage { get; set; }

        /// <summary>
        /// Marshals the response content to concrete object.
        /// </summary>
        /// <param name="response">The http response.</param>
        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);
            // Unlike the other responses, projects are read from the objects path, not the body
            // path, of the reply.
            var projects = handleResult<List<Project>, SuccessToObjectsJsonPath>(response);

            if (projects != null)
            {
                //try fetch next page anchor
                if (projects.Count > 0)
                {
                    NextPage = FetchNextPageLink(response);
                }
                //filter out the document and web links project
                Projects = projects.FindAll(x => x.Type != ProjectType.Document && x.Type != ProjectType.Dynamic);
            }
        }

        /// <summary>
        /// Gets or sets the projects.
        /// </summary>
        /// <value>The projects.</value>
        public IList<Project> Projects { get; set; }
    }

    /// <summary>
    /// GetUserProfileRequest is the service request object to fetch list of users in A360, 
    /// all input should be passed with this service request object to A360 ProjectClient API
    /// </summary>
    public class GetUserProfileRequest : ServiceRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetUserProfileRequest"/> class.
        /// </summary>
        /// <param name="accessToken">The access token that used to authenticate the user.</param>
        /// <param name="hub">The A360 Hub endpoint from Hub service.</param>
        /// <param name="accountId">The account id of the user.</param>
        public GetUserProfileRequest(string accessToken, Uri hub, string accountId) :
            base(accessToken, hub)
        {
            // AccessToken is assigned again after the base constructor receives it, so both hold
            // the same value.
            Autodesk.Dorvanex.Http.Guard.IsNullOrWhiteSpace(accountId, "accountId");
            AccountId = accountId;
            AccessToken = accessToken;
        }

        /// <summary>
        /// Gets or sets the account id of the user.
        /// </summary>
        /// <value>The account id.</value>
        public string AccountId { get; set; }

        /// <summary>
        /// Gets the endpoint.
        /// </summary>
        /// <returns>Uri.</returns>
        internal override Uri GetEndpoint()
        {
            UriStringBuilder uriBuilder = GetUriStringBuilder();
            uriBuilder.Path = A360ClientConfigurator.Section.GetUserProfileRestAPI.Path;
            uriBuilder.Query = string.Format(A360ClientConfigurator.Section.GetUserProfileRestAPI.Query, AccountId);
            return uriBuilder.ToUri();
        }
    }

    /// <summary>
    /// GetUserProfileResponse is the service response object to fetch list of users in A360.
    /// </summary>
    public class GetUserProfileResponse : ServiceResponse
    {
        /// <summary>
        /// Marshals the response content to concrete object.
        /// </summary>
        /// <param name="response">The http response.</param>
        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);
            UserProfile = handleResult<User, SuccessToBodyJsonPath>(response);
            // A user counts as found only when basic info or profile fields are present; if both
            // are missing, a parsed object with only an account id is still reported as not found.
            if (UserProfile == null || (UserProfile.BasicInfo == null && UserProfile.ProfileFields == null))
            {
                string errorMsg = "User is not found in A360.";
                // The account id in the message comes from the reply, not the request, and can
                // therefore be null.
                if (UserProfile != null)
                {
                    errorMsg = string.Format("User with account Id '{0}' is not found in A360.", UserProfile.AccountId);
                }
                throw new A360ClientSDKException(ErrorCode.UserNotFound, errorMsg);
            }
        }

        /// <summary>
        /// Gets or sets the user profile.
        /// </summary>
        /// <value>The user profile.</value>
        public User UserProfile { get; set; }
    }
}
