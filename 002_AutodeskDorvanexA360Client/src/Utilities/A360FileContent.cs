using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.A360Client.Utilities
{
    /// <summary>
    /// The multipart form of a file upload.
    /// </summary>
    internal class A360FileContent : MultipartFormDataContent
    {
        /// <summary>
        /// Adds the stream as a file part named after the file.
        /// </summary>
        public void Add(Stream stream, string fileName)
        {
            var content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            Add(content, fileName, fileName);
        }
    }
}
