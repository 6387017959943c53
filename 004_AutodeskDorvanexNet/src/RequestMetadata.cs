using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    ///     What a request is made of before it becomes an HTTP message.
    /// </summary>
    public interface IRequestMetadata
    {
        HttpMethod Method { get; set; }

        /// <summary>
        ///     The service's base address; the path components are added to its path.
        /// </summary>
        Uri Endpoint { get; set; }

        IDictionary<string, string> Headers { get; }

        List<string> PathComponents { get; }

        /// <summary>
        ///     The query parameters.
        /// </summary>
        IDictionary<string, string> Parameters { get; }

        HttpContent Content { get; set; }

        /// <summary>
        ///     The endpoint with the path components and parameters added.
        /// </summary>
        Uri RequestUri { get; }
    }

    public class RequestMetadata : IRequestMetadata
    {
        public RequestMetadata()
        {
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            PathComponents = new List<string>();
            Parameters = new Dictionary<string, string>();
        }

        public HttpMethod Method { get; set; }

        public Uri Endpoint { get; set; }

        public IDictionary<string, string> Headers { get; private set; }

        public List<string> PathComponents { get; private set; }

        public IDictionary<string, string> Parameters { get; private set; }

        public HttpContent Content { get; set; }

        public Uri RequestUri
        {
            get
            {
                var builder = new UriStringBuilder(Endpoint);
                builder.PathComponents.AddRange(PathComponents.Select(Uri.EscapeDataString));
                foreach (var parameter in Parameters)
                {
                    builder.QueryComponents[Uri.EscapeDataString(parameter.Key)] = Uri.EscapeDataString(parameter.Value);
                }

                return builder.ToUri();
            }
        }
    }
}
