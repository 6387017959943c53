/*
 * Requests a batch of upload tokens with a POST whose requested count goes into the configured
 * query template. MarshallRequest lets the user identity add its data to the message first, then
 * sets the method and asks for a JSON reply.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Autodesk.Dorvanex.A360Client.Configuration;
    using Autodesk.Dorvanex.Http;

    internal class GetUploadTokenRequest : ServiceRequest
    {
        /// <summary>
        /// The count defaults to 1 and is not range-checked here, so zero or a negative number
        /// reaches the query unchanged.
        /// </summary>
        public GetUploadTokenRequest(IUserIdentity userIdentity, Uri hub, int count = 1)
            : base(userIdentity.Identity, hub)
        {
            Guard.IsNull(userIdentity, "userIdentity");

            this.Method = HttpMethod.Post;
            this.Count = count;
            this.UserIdenetity = userIdentity;
        }

        public IUserIdentity UserIdenetity
        {
            get;
            set;
        }

        public int Count
        {
            get;
            set;
        }

        internal override void MarshallRequest(HttpRequestMessage request)
        {
            // The identity marshals first, so the method and Accept header set after it are added
            // on top of whatever it put on the message.
            this.UserIdenetity.MarshallRequest(request);
            request.Method = Method;
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        internal override Uri GetEndpoint()
        {
            var uriStringBuilder = this.GetUriStringBuilder();
            uriStringBuilder.Path = A360ClientConfigurator.Section.GetUploadTokensRestAPI.Path;
            // Count is formatted into the configured query template, so a request for 3 tokens
            // sends 3 there.
            uriStringBuilder.Query = string.Format(A360ClientConfigurator.Section.GetUploadTokensRestAPI.Query, this.Count);
            return uriStringBuilder.ToUri();
        }
    }
}
