/*
 * Checks the result of a single-file upload. After base handling, the body is parsed into a token
 * and file name, and a missing result or token raises FileUploadFail with the raw response text.
 * GenerateA360Exception maps the server-error id to the same error code.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System;
    using System.Net.Http;
    using Autodesk.Dorvanex.A360Client.DTO;
    using Autodesk.Dorvanex.A360Client.Utilities;

    internal class UploadResponse : ServiceResponse
    {
        /// <summary>
        /// Used only to test that a token came back; its values are not kept on the response.
        /// </summary>
        private class UploadFileInfo
        {
            public string Token
            {
                get;
                set;
            }

            public string FileName
            {
                get;
                set;
            }
        }

        internal override void MarshalResponse(HttpResponseMessage response)
        {
            base.MarshalResponse(response);

            var uploadInfo = this.handleResult<UploadFileInfo, SuccessToBodyJsonPath>(response);

            // A null result and a result without a token are both treated as failed uploads, and
            // the raw reply is put into the message.
            if (uploadInfo == null || uploadInfo.Token == null)
            {
                string errMessage = TryGetResponseContent(response);
                throw new A360ClientSDKException(ErrorCode.FileUploadFail, 
                    String.Format("Upload the file failed. JsonData:{0}", errMessage));
            }
        }

        internal override A360ClientSDKException GenerateA360Exception(A360Error error)
        {
            // Only MESSAGE_SERVER_ERROR is remapped; a null error or any other id goes to the base
            // mapping.
            if (error != null && ErrorId.MESSAGE_SERVER_ERROR == error.Id)
            {
                return new A360ClientSDKException(ErrorCode.FileUploadFail, error.ToString());
            }

            return base.GenerateA360Exception(error);
        }
    }    
}
