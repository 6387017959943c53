/*
 * Reads the document-store reply into Info and accepts two shapes: a single object at the body
 * path, or a list at the objects path, whose first element is used. If neither shape yields an id,
 * FileUploadFail is thrown with the raw JSON. GenerateA360Exception maps a group-access error to
 * ProjectNotFound and a missing-entity error to ModelNotFound.
 */
namespace Autodesk.Dorvanex.A360Client
{
    using System;
    using System.Net.Http;
    using Autodesk.Dorvanex.A360Client.DTO;
    using Autodesk.Dorvanex.A360Client.Utilities;
    using System.Collections.Generic;

    internal class DocStoreResponse : ServiceResponse
    {
        /// <summary>
        /// Title and Description are nested objects with a type and content, not plain strings.
        /// </summary>
        public class DocStoreInfo
        {
            public string Id { get; set; }

            public string PermalinkUrl { get; set; }

            public string MimeType { get; set; }

            public string LatestFileName { get; set; }

            public int LatestVersionNo { get; set; }
            public ContentInfo Description { get; set; }
            public ContentInfo Title {get; set;}
        }
        public class ContentInfo
        {
            public string Type { get; set; }
            public string Content { get; set; }
        }
        public DocStoreInfo Info { get; set; }

        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);
            var infoFromBody = this.handleResult<DocStoreInfo, SuccessToBodyJsonPath>(response);

            if (infoFromBody == null)
            {
                throw new A360ClientSDKException(ErrorCode.FileUploadFail, String.Format("Fail to store document. JsonData:{0}", TryGetResponseContent(response)));
            }

            // A body object without an Id makes the code parse the raw JSON again as a list. For
            // example, a list of two entries keeps the first; an empty list, or a first entry
            // without an Id, throws.
            if (infoFromBody.Id == null)
            {
                string json = TryGetResponseContent(response);
                var infos = ParseResult<List<DocStoreInfo>>.Parse(json, new A360JsonPathConverter<SuccessToObjectsJsonPath>());
                if(infos.Result == null || infos.Result.Count < 1 || infos.Result[0].Id == null)
                {
                    throw new A360ClientSDKException(ErrorCode.FileUploadFail, String.Format("Fail to store document. JsonData:{0}", json));
                }
                this.Info = infos.Result[0];
            }
            else
            {
                this.Info = infoFromBody;
            }
        }

        internal override A360ClientSDKException GenerateA360Exception(A360Error error)
        {
            if (error != null)
            {
                // Only these two ids are remapped here; a null error and all other ids go to the
                // base mapping.
                switch (error.Id)
                {
                    case ErrorId.EXCEPTION_CANNOTACCESS_GROUP:
                        return new A360ClientSDKException(ErrorCode.ProjectNotFound, error.ToString());

                    case ErrorId.ERROR_NO_SUCH_ENTITY:
                        return new A360ClientSDKException(ErrorCode.ModelNotFound, error.ToString());
                }
            }

            return base.GenerateA360Exception(error);
        }
    }
}
