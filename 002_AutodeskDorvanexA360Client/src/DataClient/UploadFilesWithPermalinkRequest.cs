/*
 * Adds files to an existing document named by a permalink id. GetDocStoreRequest hands the tokens,
 * title and description to a DocStoreWithPermalinkRequest.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Dorvanex.Http;
    public class UploadFilesWithPermalinkRequest : UploadFilesRequest
    {
        public UploadFilesWithPermalinkRequest(IUserIdentity userIdentity, Uri hub, string permalinkId, Dictionary<string, string> filePaths,
            string hostName = null)
            : base(userIdentity, hub, filePaths, hostName)
        {
            Guard.IsNullOrWhiteSpace(permalinkId, "permalinkId");

            PermalinkId = permalinkId;
        }
        
        public string PermalinkId
        {
            get;
            set;
        }

        internal override DocStoreRequest GetDocStoreRequest(List<DocStoreRequest.UploadToken> uploadTokens)
        {
            // IsSkyscraperRvtFile is not passed on, since the permalink payload has no file type
            // fields; the composite flag is recomputed from the current HostName.
            return new DocStoreWithPermalinkRequest(this.UserIdenetity, this.Hub, this.PermalinkId, uploadTokens, !string.IsNullOrWhiteSpace(this.HostName))
            {
                Title = Title,
                Description = Description
            };
        }
    }
}
