/*
 * Turns on the extension for a hub by POSTing a fixed JSON body that names the edition "business"
 * to the configured path and query. The reply is read as a single Hub. An invalid-edition error
 * becomes EnableSkyscraperExtensionFail.
 */
namespace Autodesk.Dorvanex.A360Client.HubClient
{
    using System;
    using System.Net.Http;
    using Autodesk.Dorvanex.A360Client.Configuration;
using Autodesk.Dorvanex.A360Client.DTO;
    using Autodesk.Dorvanex.A360Client.Utilities;
    public class EnableSkyscraperExtensionRequest : ServiceRequest
    {
        public EnableSkyscraperExtensionRequest(string accessToken, Uri hub)
            : base(accessToken, hub)
        {
            Method = HttpMethod.Post;
        }

        internal override void MarshallRequest(HttpRequestMessage request)
        {
            // Base marshalling runs first, and the content is set afterwards, so the body is
            // always this fixed UTF-8 JSON with an application/json content type.
            base.MarshallRequest(request);
            request.Content = new StringContent("{\"edition\": \"business\"}", System.Text.Encoding.UTF8, "application/json");
        }

        internal override Uri GetEndpoint()
        {
            var uriStringBuilder = this.GetUriStringBuilder();
            var api = A360ClientConfigurator.Section.EnableSkyscraperExtensionAPI;
            uriStringBuilder.Path = api.Path;
            uriStringBuilder.Query = api.Query;

            return uriStringBuilder.ToUri();
        }
    }

    public class EnableSkyscraperExtensionResponse : ServiceResponse
    {
        public Hub Hub { get; set; }

        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);
            // The parsed hub is stored exactly as handleResult returns it.
            Hub = handleResult<Hub, SuccessToBodyJsonPath>(response);
        }

        internal override A360ClientSDKException GenerateA360Exception(A360Error error)
        {
            // Only ERROR_INVALID_EDITION is remapped; a null error or any other id goes to the
            // base mapping.
            if (error != null && ErrorId.ERROR_INVALID_EDITION == error.Id)
            {
                return new A360ClientSDKException(ErrorCode.EnableSkyscraperExtensionFail, error.ToString());
            }

            return base.GenerateA360Exception(error);
        }
    }
}
