using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Extensions to the <see cref="HttpResponseMessage"/> class.
    /// </summary>
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Serialize this message HttpContent to a byte array
        /// </summary>
        /// <returns>The result of the task as a byte array of the HttpContent</returns>
        public static async Task<byte[]> SerializeToByteArrayAsync(this HttpResponseMessage response)
        {
            // Buffer the response before serializing
            if (response.Content != null)
            {
                // Buffering lets the content be read again after this call; a response with no
                // content skips this step.
                await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
            }
            
            // Serialize to memory
            HttpMessageContent content = new HttpMessageContent(response);
            // The bytes hold the whole HTTP message, with status line, headers and body, not the
            // body alone.
            byte[] buffer = await content.ReadAsByteArrayAsync().ConfigureAwait(false);

            return buffer;
        }
    }
}
