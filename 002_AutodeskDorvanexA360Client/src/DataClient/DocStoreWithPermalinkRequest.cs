/*
 * Adds uploaded files to an existing document identified by a permalink id. The endpoint path is
 * the configured permalink template with the id formatted in. Payload builds the JSON body once
 * and caches it. The body carries the title, description, composite flag, an empty page info and
 * the token array, but no project, folder or file type fields.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Text;
    using Autodesk.Dorvanex.A360Client.Configuration;
    using Autodesk.Dorvanex.Http;
    using Newtonsoft.Json;

    internal class DocStoreWithPermalinkRequest : DocStoreRequest
    {
        /// <summary>
        /// Cached body: built on the first read of Payload, so later changes to Title, Description
        /// or PermalinkId do not reach it.
        /// </summary>
        private string _payload;

        public DocStoreWithPermalinkRequest(IUserIdentity userIdentity, Uri hub, string permalinkId,
            List<UploadToken> uploadTokens, bool isCompositeDesign=false) : base (userIdentity, hub, uploadTokens, isCompositeDesign)
        {
            Guard.IsNullOrWhiteSpace(permalinkId, "permalinkId");

            PermalinkId = permalinkId;
        }
       
        public string PermalinkId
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
            // PermalinkId is formatted into the configured path template without any escaping.
            uriStringBuilder.Path = string.Format(A360ClientConfigurator.Section.DocStorePermalinkAPI.Path, this.PermalinkId);

            return uriStringBuilder.ToUri();
        }

        private string GeneratePayload()
        {
            var tokensBuilder = new StringBuilder();

            foreach (var token in this.UploadTokens)
            {
                var tokenJson = string.Format("{{\"token\": {0}, \"filePath\": {1}, \"relationShipType\": {2}}}",
                    JsonConvert.ToString(token.Token), JsonConvert.ToString(token.FilePath), token.RelationshipType == RelationshipType.Null ? "null" : "\"Parent\"");
                // The comma goes only before entries after the first, so no tokens gives an empty
                // array and one token gives a single object.
                if (tokensBuilder.Length < 1)
                {
                    tokensBuilder.Append(tokenJson);
                }
                else
                {
                    tokensBuilder.Append("," + tokenJson);
                }
            }

            // Placeholder order differs from the folder request: {0} title, {1} description, {2}
            // composite flag, {3} and {4} page url and title, {5} tokens.
            string template =
                "{{\"title\": " +
                "{{\"content\": {0}, \"contentType\": {{\"type\": \"html\"}}}}, " +
                "\"description\": " +
                "{{\"content\": {1}, \"contentType\": {{\"type\": \"html\"}}}}, " +
                          "\"compositeDesign\": {2}, " +
                          "\"pageInfo\": {{\"url\": \"{3}\", \"title\": \"{4}\"}}, \"tokens\": [{5}]}}";

            // A blank Title or Description becomes JSON null; page url and title are always empty
            // strings.
            return string.Format(template, 
                string.IsNullOrWhiteSpace(this.Title) ? "null" : JsonConvert.ToString(this.Title),
                string.IsNullOrWhiteSpace(this.Description) ? "null" : JsonConvert.ToString(this.Description),
                this.IsCompositeDesign ? "true" : "false", "", "", tokensBuilder.ToString());
        }
        
    }
}
