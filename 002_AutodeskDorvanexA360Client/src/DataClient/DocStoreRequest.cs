/*
 * Base for the PUT request that registers already-uploaded files as one document. It holds the
 * user identity, the ordered upload tokens and the composite-design flag. It sends the payload
 * string that a subclass produces as a UTF-8 JSON body.
 */
using Autodesk.Dorvanex.Http;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Autodesk.Dorvanex.A360Client.DataClient
{
    internal abstract class DocStoreRequest : ServiceRequest
    {
        /// <summary>
        /// The base constructor receives userIdentity.Identity as its access token, so its guards
        /// also require a non-blank identity and a non-null hub. Method is switched from the base
        /// default GET to PUT.
        /// </summary>
        public DocStoreRequest(IUserIdentity userIdentity, Uri hub, List<UploadToken> uploadTokens, bool isCompositeDesign) : base(userIdentity.Identity, hub)
        {
            Guard.IsNull(uploadTokens, "uploadTokens");
            this.UserIdenetity = userIdentity;
            this.UploadTokens = uploadTokens;
            this.IsCompositeDesign = isCompositeDesign;
            Method = HttpMethod.Put;
        }

        public IUserIdentity UserIdenetity { get; set; }

        #region DocStore Common Fields

        public string Title { get; set; }

        public string Description { get; set; }

        #endregion DocStore Common Fields

        public bool IsCompositeDesign { get; set; }

        public List<UploadToken> UploadTokens { get; set; }

        /// <summary>
        /// Does not call the base version, so no x-user-access-token header is added. The identity
        /// writes its own headers instead. ExpectContinue false sends the body without waiting for
        /// a 100-continue reply. Payload is read each time a message is built.
        /// </summary>
        internal override void MarshallRequest(HttpRequestMessage request)
        {
            UserIdenetity.MarshallRequest(request);

            request.Method = this.Method;
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Headers.ExpectContinue = false;
            request.Content = new StringContent(this.Payload, Encoding.UTF8, "application/json");
        }

        #region DocStoreRequest Elements Common in both V2 and V3

        /// <summary>
        /// Parent marks the host file of a composite design. Every other file is Null.
        /// </summary>
        public enum RelationshipType
        {
            Null = 0,
            Parent = 1,
        }

        #endregion DocStoreRequest Elements Common in both V2 and V3

        #region Payload

        public abstract string Payload { get; }

        #endregion Payload

        /// <summary>
        /// One entry per uploaded file, linking the service token to the remote path, the local
        /// path and the upload name.
        /// </summary>
        public class UploadToken
        {
            public string Token { get; set; }

            public string FilePath { get; set; }

            public RelationshipType RelationshipType { get; set; }

            public string LocalPath { get; set; }

            public string FileName { get; set; }
        }
    }
}
