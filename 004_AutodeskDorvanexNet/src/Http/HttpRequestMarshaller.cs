using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Makes the HTTP message of a request: its method, address, headers and content, tagged with
    ///     the id of the call it belongs to.
    /// </summary>
    public class HttpRequestMarshaller : IMarshaller<IRequestMetadata, HttpRequestMessage>
    {
        private readonly string _requestId;

        public HttpRequestMarshaller(string requestId)
        {
            _requestId = requestId;
        }

        public Task<HttpRequestMessage> MarshalAsync(IRequestMetadata input)
        {
            var request = new HttpRequestMessage(input.Method, input.RequestUri) { Content = input.Content };
            foreach (var header in input.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(header.Key);
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            if (!string.IsNullOrWhiteSpace(_requestId) && !request.Headers.Contains("x-ads-request-id"))
            {
                request.Headers.Add("x-ads-request-id", _requestId);
            }

            return Task.FromResult(request);
        }
    }

    /// <summary>
    ///     Carries a request's log item along with the message, for the diagnostic handler.
    /// </summary>
    public static class HttpRequestMessageLogExtensions
    {
        private const string LogItemKey = "Dorvanex.LogItem";

        public static void SetLogItem(this HttpRequestMessage request, LogItem item)
        {
            request.Properties[LogItemKey] = item;
        }

        public static LogItem GetLogItem(this HttpRequestMessage request)
        {
            object item;
            return request.Properties.TryGetValue(LogItemKey, out item) ? item as LogItem : null;
        }
    }
}
