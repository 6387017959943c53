/*
 * Asks the hub service whether the extension is present, using the configured path and query with
 * the method left to the base request. The reply is parsed as a list of hubs, and IsEnabled is
 * true when that list is non-empty.
 */
namespace Autodesk.Dorvanex.A360Client.HubClient
{
    using System;
    using System.Net.Http;
    using Autodesk.Dorvanex.A360Client.Configuration;
using Autodesk.Dorvanex.A360Client.DTO;
    using Autodesk.Dorvanex.A360Client.Utilities;
    public class CheckSkyscraperExtensionRequest : ServiceRequest
    {
        public CheckSkyscraperExtensionRequest(string accessToken, Uri hub)
            : base(accessToken, hub)
        {
            
        }

        internal override Uri GetEndpoint()
        {
            var uriStringBuilder = this.GetUriStringBuilder();
            var api = A360ClientConfigurator.Section.CheckSkyscraperExtensionAPI;
            uriStringBuilder.Path = api.Path;
            uriStringBuilder.Query = api.Query;
            
            return uriStringBuilder.ToUri();
        }
    }

    public class CheckSkyscraperExtensionResponse : ServiceResponse
    {
        public bool IsEnabled { get; private set; }

        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);

            var hubs = this.handleResult<System.Collections.Generic.List<Hub>, SuccessToObjectsJsonPath>(response);
            // A null or empty list gives false and one or more hubs give true; the hubs themselves
            // are not inspected.
            this.IsEnabled = hubs != null && hubs.Count > 0 ? true : false;
        }
    }
}
