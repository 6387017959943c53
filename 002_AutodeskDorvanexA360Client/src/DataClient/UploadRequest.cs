/*
 * Sends one file's content to the upload endpoint addressed by its upload token. MarshallRequest
 * lets the identity mark the message first, then sets connection and Accept headers. It then wraps
 * the stream in A360FileContent under the file name and sets POST. The endpoint path is the
 * configured template with the token formatted in, plus a fixed configured query.
 */
namespace Autodesk.Dorvanex.A360Client.DataClient
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Autodesk.Dorvanex.A360Client.Configuration;
    using Autodesk.Dorvanex.A360Client.Utilities;
    using Autodesk.Dorvanex.Http;

    internal class UploadRequest : ServiceRequest
    {
        /// <summary>
        /// fileName has a default of null, but the guard below rejects a null or blank name, so
        /// callers must always supply it.
        /// </summary>
        public UploadRequest(IUserIdentity userIdentity, Uri hub, string uploadToken, Stream fileStream, string fileName = null)
            : base(userIdentity.Identity, hub)
        {
            Guard.IsNullOrWhiteSpace(uploadToken, "uploadToken");
            Guard.IsNull(fileStream, "fileStream");
            Guard.IsNullOrWhiteSpace(fileName, "fileName");

            this.UploadToken = uploadToken;
            this.FileStream = fileStream;
            this.FileName = fileName;
            this.Method = HttpMethod.Post;
            this.UserIdenetity = userIdentity;
        }

        public IUserIdentity UserIdenetity
        {
            get;
            set;
        }

        public string UploadToken
        {
            get;
            set;
        }

        public Stream FileStream
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }
        
        internal override void MarshallRequest(HttpRequestMessage request)
        {
            this.UserIdenetity.MarshallRequest(request);
            request.Headers.Connection.Add("keep-alive");
            // Suppresses the Expect: 100-continue header, so HttpClient sends the body without
            // first waiting for an interim reply.
            request.Headers.ExpectContinue = false;

            request.Headers.Accept.Clear();
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
            request.Headers.UserAgent.Add(HttpClientHelper.ProductHeader);

            var formData = new A360FileContent();
            formData.Add(this.FileStream, this.FileName);
            request.Content = formData;

            request.Method = Method;
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        internal override Uri GetEndpoint()
        {
            var uriStringBuilder = this.GetUriStringBuilder();
            uriStringBuilder.Path = string.Format(A360ClientConfigurator.Section.UploadRestAPI.Path, this.UploadToken);
            uriStringBuilder.Query = A360ClientConfigurator.Section.UploadRestAPI.Query;

            return uriStringBuilder.ToUri();
        }
    }
}
