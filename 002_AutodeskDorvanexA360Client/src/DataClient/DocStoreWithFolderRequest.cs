/*
 * Registers files that have already been uploaded as a document in a project, and optionally
 * inside a folder. GetEndpoint picks the single-file API, which carries the one token in its
 * query, or the multi-file API. The Payload property builds the JSON body once through
 * GeneratePayload and then returns the cached string. That body holds every upload token, the
 * title and description, and the project id as both context point and publish target. It also
 * holds the parent folder when one is given, and a fixed file type and MIME type when
 * IsForceSetSkyscraperMimeType finds an .rvt target.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using Autodesk.Dorvanex.A360Client.Configuration;
    using Autodesk.Dorvanex.Http;
    using Newtonsoft.Json;

    internal class DocStoreWithFolderRequest : DocStoreRequest
    {
        /// <summary>
        /// Cached body: null until Payload is first read and never rebuilt after that, so changing
        /// Title, Description, FolderId or IsSkyscraperRvtFile after the first read does not alter
        /// the body.
        /// </summary>
        private string _payload;

        public DocStoreWithFolderRequest(IUserIdentity userIdentity, Uri hub, string projectId, string folderId, 
            List<UploadToken> uploadTokens, bool isCompositeDesign=false)
            :base(userIdentity, hub, uploadTokens, isCompositeDesign)
        {
            // Only projectId is checked; folderId may be null or blank, and then the payload
            // simply has no parent entry.
            Guard.IsNullOrWhiteSpace(projectId, "projectId");

            ProjectId = projectId;
            FolderId = folderId;
            // Defaults to true; UploadFilesWithFolderRequest overwrites it through its object
            // initializer, which runs after this constructor.
            IsSkyscraperRvtFile = true;
        }

        public string ProjectId
        {
            get;
            set;
        }

        public string FolderId
        {
            get;
            set;
        }

        public bool IsSkyscraperRvtFile
        {
            get;
            set;
        }

        public override string Payload
        {
            get
            {
                if (this._payload == null)
                {
                    this._payload = this.GeneratePayload();
                }

                return this._payload;
            }
        }

        internal override Uri GetEndpoint()
        {
            var uriStringBuilder = this.GetUriStringBuilder();
            // The single-file route needs both a non-composite request and exactly one token. For
            // example, one token without composite design formats that token into the configured
            // query template. Two tokens, or one token with composite design, take the multi-file
            // path and set no query.
            if (!this.IsCompositeDesign && this.UploadTokens.Count == 1)
            {
                uriStringBuilder.Path = A360ClientConfigurator.Section.DocStoreSingleFileRestAPI.Path;
                var query = string.Format(A360ClientConfigurator.Section.DocStoreSingleFileRestAPI.Query,
                   this.UploadTokens[0].Token);
                uriStringBuilder.Query = query;
            }
            else
            {
                uriStringBuilder.Path = A360ClientConfigurator.Section.DocStoreMultiFilesRestAPI.Path;
            }

            return uriStringBuilder.ToUri();
        }

        private string GeneratePayload()
        {
            var tokensBuilder = new StringBuilder();

            foreach (var token in this.UploadTokens)
            {
                // Token and path go through JsonConvert.ToString so quotes and backslashes are
                // escaped; any relationship type other than Null is sent as "Parent".
                var tokenJson = string.Format("{{\"token\": {0}, \"filePath\": {1}, \"relationShipType\": {2}}}",
                    JsonConvert.ToString(token.Token), JsonConvert.ToString(token.FilePath), token.RelationshipType == RelationshipType.Null ? "null" : "\"Parent\"");
                // A comma goes before every entry after the first, so the array has no trailing
                // comma; an empty token list produces "tokens": [].
                if (tokensBuilder.Length < 1)
                {
                    tokensBuilder.Append(tokenJson);
                }
                else
                {
                    tokensBuilder.Append("," + tokenJson);
                }
            }

            // Left empty, placeholder {8} inserts nothing and the file type and MIME type keys are
            // absent.
            var skyscraperMimeType = string.Empty;
            if (this.IsForceSetSkyscraperMimeType())
            {
                skyscraperMimeType = string.Format(" \"fileType\": \"{0}\", \"mimeType\":\"{1}\",", "rvtx", "application/vnd.autodesk.r360");
            }
            // A blank FolderId inserts nothing; otherwise the escaped id is wrapped in a parent
            // object whose trailing comma separates it from the "tokens" key that follows
            // placeholder {4}.
            var parentFolderId = string.IsNullOrWhiteSpace(this.FolderId) ? string.Empty : string.Format("\"parent\": {{\"fd\": {0}, \"isFile\": \"false\"}},", JsonConvert.ToString(this.FolderId));
            // Placeholders: {0} composite flag, {1} escaped project id (used twice), {2} and {3}
            // page url and title, {4} parent fragment, {5} tokens, {6} title, {7} description, {8}
            // file type fragment; doubled braces are literal braces.
            string template =
                "{{\"title\": " + 
                "{{\"content\": {6}, \"contentType\": {{\"type\": \"html\"}}}}, " + 
                "\"description\": " + 
                "{{\"content\": {7}, \"contentType\": {{\"type\": \"html\"}}}}, " +
                "\"compositeDesign\": {0}, \"contextPoints\": [{{\"type\": \"Group\", \"value\": {1}, \"name\": \"This Group\", \"defaultPt\": \"true\"}}],{8} \"publishedTo\": {{\"id\": {1}, \"type\": \"Group\"}}, \"visibility\": \"Invitees Only\", " +
                          "\"pageInfo\": {{\"url\": \"{2}\", \"title\": \"{3}\"}}, {4} \"tokens\": [{5}]}}";

            // Page url and title are always passed empty; a blank Title or Description is written
            // as JSON null rather than as an empty string.
            return string.Format(template, this.IsCompositeDesign ? "true" : "false", JsonConvert.ToString(this.ProjectId), "", "", parentFolderId, tokensBuilder.ToString(),
                string.IsNullOrWhiteSpace(this.Title) ? "null" : JsonConvert.ToString(this.Title), 
                string.IsNullOrWhiteSpace(this.Description) ? "null" : JsonConvert.ToString(this.Description), 
                skyscraperMimeType);
        }
        
        /// <summary>
        /// With one token that token is checked; with several tokens the first one whose
        /// relationship is Parent is checked. The extension match uses string.Compare, which is
        /// case-sensitive, so "a.rvt" returns true and "A.RVT" returns false. The check reads
        /// FileName, while the payload sends FilePath.
        /// </summary>
        private bool IsForceSetSkyscraperMimeType()
        {
            if (this.IsSkyscraperRvtFile && this.UploadTokens != null && this.UploadTokens.Count > 0)
            {
                UploadToken targetToken;
                if (this.UploadTokens.Count == 1)
                {
                    targetToken = this.UploadTokens[0];
                }
                else
                {
                    targetToken = this.UploadTokens.FirstOrDefault(x => x.RelationshipType == RelationshipType.Parent);
                }

                if (targetToken == null)
                {
                    // Reached only when IsSkyscraperRvtFile is true and several tokens include no
                    // Parent; because GeneratePayload calls this, the exception surfaces on the
                    // first read of Payload.
                    throw new NotImplementedException("have not implement the function uploading Multiple files without Composite design");
                }

                var fileExtension = Path.GetExtension(targetToken.FileName);
                if (string.Compare(fileExtension, ".rvt") == 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
