/*
 * Uploads files into a project and optional folder. GetDocStoreRequest copies the project id,
 * folder id, title, description and IsSkyscraperRvtFile, together with the tokens, into a
 * DocStoreWithFolderRequest.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Dorvanex.Http;

    public class UploadFilesWithFolderRequest : UploadFilesRequest
    {
        public UploadFilesWithFolderRequest(IUserIdentity userIdentity, Uri hub, string projectId, Dictionary<string, string> filePaths,
            string hostName = null) : base(userIdentity, hub, filePaths, hostName)
        {
            Guard.IsNullOrWhiteSpace(projectId, "projectId");

            ProjectId = projectId;
        }

        public string ProjectId
        {
            get;
            set;
        }

        /// <summary>
        /// Optional and not set by the constructor; left null or blank, the stored document gets no
        /// parent folder.
        /// </summary>
        public string FolderId
        {
            get;
            set;
        }

        internal override DocStoreRequest GetDocStoreRequest(List<DocStoreRequest.UploadToken> uploadTokens)
        {
            // The composite flag is recomputed from the current HostName. The initializer runs
            // after the constructor, so IsSkyscraperRvtFile replaces that constructor's default of
            // true.
            return new DocStoreWithFolderRequest(this.UserIdenetity, this.Hub, this.ProjectId, this.FolderId, uploadTokens, !string.IsNullOrWhiteSpace(this.HostName))
            {
                Title = this.Title,
                Description = this.Description,
                IsSkyscraperRvtFile = this.IsSkyscraperRvtFile
            };
        }
    }
}
