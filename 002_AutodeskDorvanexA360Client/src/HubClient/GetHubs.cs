/*
 * Lists hubs. One constructor builds the hub URI from the configured A360HubEndpoint scheme, host
 * and port; the other takes an explicit registry URI. GetEndpoint chooses the path by the
 * configured server name. Any value except "Development" uses the hub API path, while
 * "Development" uses the site API path with the account id or the configured MyId. The reply is
 * parsed as a list of hubs.
 */
namespace Autodesk.Dorvanex.A360Client.HubClient
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using Autodesk.Dorvanex.A360Client.Configuration;
    using Autodesk.Dorvanex.A360Client.Utilities;
    using Autodesk.Dorvanex.Http;
using Autodesk.Dorvanex.A360Client.DTO;

    public class GetHubsRequest : ServiceRequest
    {
        /// <summary>
        /// After the base constructor runs, Hub is overwritten with the URI built from
        /// configuration, so the account id and endpoint settings fully decide the target.
        /// </summary>
        public GetHubsRequest(string accessToken, string accountId = null) : base(accessToken)
        {
            this.AccountId = accountId;
            var configuration = A360ClientConfigurator.Section;
            var uriBuilder = new UriStringBuilder();
            uriBuilder.Scheme = configuration.A360HubEndpoint.Scheme;
            uriBuilder.Host = configuration.A360HubEndpoint.Host;
            uriBuilder.Port = configuration.A360HubEndpoint.Port;
            this.Hub = uriBuilder.ToUri();
        }

        /// <summary>
        /// The first argument is forwarded to the base constructor unchanged, and Hub comes from
        /// hubRegistryUri.
        /// </summary>
        public GetHubsRequest(string traceId, Uri hubRegistryUri, string accountId = null)
            : base(traceId, hubRegistryUri)
        {
            this.AccountId = accountId;
        }

        public string AccountId
        {
            get;
            set;
        }

        internal override Uri GetEndpoint()
        {
            var uriStringBuilder = GetUriStringBuilder();

            // The comparison ignores case, so "development" or "DEVELOPMENT" takes the site
            // branch. Any other value, including a null or empty server name, takes the hub path.
            if (string.Compare(A360ClientConfigurator.Section.Credentials.Server, "Development", true) != 0)
            {
                uriStringBuilder.Path = A360ClientConfigurator.Section.GetHubsRestAPI.HubAPIPath;
            }
            else
            {
                // A blank AccountId falls back to the configured MyId value in the same site path
                // template.
                if (string.IsNullOrWhiteSpace(this.AccountId))
                {
                    uriStringBuilder.Path = string.Format(A360ClientConfigurator.Section.GetHubsRestAPI.SiteAPIPath,
                        A360ClientConfigurator.Section.GetHubsRestAPI.MyId);
                }
                else
                {
                    uriStringBuilder.Path = string.Format(A360ClientConfigurator.Section.GetHubsRestAPI.SiteAPIPath, this.AccountId);
                }
            }
            
            return uriStringBuilder.ToUri();
        }
    }

    public class GetHubsResponse : ServiceResponse
    {
        public IList<Hub> Hubs
        {
            get;
            set;
        }

        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);

            // Hubs holds whatever handleResult returns for the objects path.
            this.Hubs = this.handleResult<List<Hub>, SuccessToObjectsJsonPath>(response);            
        }       
    }
}
