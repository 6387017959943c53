/*
 * Reads the upload-token reply after the base class has handled the response. The body is parsed
 * as a list of objects whose "$" member holds a token, then flattened into UploadTokens as plain
 * strings in the order the service returned them.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System.Collections.Generic;
    using System.Net.Http;
    using Autodesk.Dorvanex.A360Client.Utilities;
    using System.Linq;
    using System.Runtime.Serialization;

    internal class GetUploadTokenResponse : ServiceResponse
    {
        /// <summary>
        /// Each list element carries its token in a JSON member literally named "$", which
        /// DataMember maps onto Token.
        /// </summary>
        [DataContract]
        private class JsonPathWrapper
        {
            [DataMember(Name = "$")]
            public string Token { get; set; }
        }

        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);

            var jsonPathToken = this.handleResult<List<JsonPathWrapper>, SuccessToObjectsJsonPath>(response);

            // One string per element, in response order; a two-element reply yields two tokens.
            UploadTokens = jsonPathToken.Select(x => x.Token).ToList();
        }

        public IList<string> UploadTokens
        {
            get;
            set;
        }
    }
}
