/*
 * Abstract base for the public request that uploads several files. It holds the file-path map,
 * title, description and flags. Subclasses turn it into the matching document-store request
 * through GetDocStoreRequest once upload tokens are available. Its own GetEndpoint returns null.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Dorvanex.Http;

    public abstract class UploadFilesRequest : ServiceRequest
    {
        public UploadFilesRequest(IUserIdentity userIdentity, Uri hub, Dictionary<string, string> filePaths, string hostName=null)
            : base(userIdentity.Identity, hub)
        {
            // A null map and an empty map are both rejected; the null check reports the name
            // "paths".
            Guard.IsNull(filePaths, "paths");
            Guard.IsEmpty(filePaths, "filePaths");

            this.FilePaths = filePaths;
            this.HostName = hostName;
            this.IsSkyscraperRvtFile = true;
            this.UserIdenetity = userIdentity;
            // Fixed at 1 with a private setter, and nothing else here assigns it.
            this.MaxConcurrncy = 1;

            // Computed once, at construction; setting HostName later leaves IsCompositeDesign
            // unchanged. The subclasses, however, recompute the flag from HostName when they build
            // the document-store request.
            this.IsCompositeDesign = !string.IsNullOrWhiteSpace(this.HostName);
        }

        public IUserIdentity UserIdenetity
        {
            get;
            set;
        }

        public Dictionary<string, string> FilePaths
        {
            get;
            set;
        }

        /// <summary>
        /// Composite design is used only when a valid host name is provided.
        /// </summary>
        public string HostName
        {
            get;
            set;
        }

        public int MaxConcurrncy
        {
            get;
            private set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
        /// <summary>
        /// Target extension is Rvt
        /// </summary>
        public bool IsSkyscraperRvtFile
        {
            get;
            set;
        }

        public bool IsCompositeDesign
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds the folder or permalink document-store request from the tokens of the already
        /// uploaded files.
        /// </summary>
        internal abstract DocStoreRequest GetDocStoreRequest(List<DocStoreRequest.UploadToken> uploadTokens);

        internal override Uri GetEndpoint()
        {
            return null;
        }
    }
}
