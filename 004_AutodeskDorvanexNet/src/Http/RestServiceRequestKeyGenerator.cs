/*
 * Builds a string key that identifies a request, from either request metadata or an
 * HttpRequestMessage, using the same layout in both cases. The key is the optional
 * "x-ads-ctx-user" value followed by a dash, then the method, a dash and the full request URI. It
 * ends with an optional dash and the Accept header.
 */
using System.Net.Http;
using System.Text;
using System.Linq;

namespace Autodesk.Dorvanex.Net.Http
{
    public class RestServiceRequestKeyGenerator
    {
        public string GenerateKey(IRequestMetadata requestData)
        {
            Guard.IsNull(requestData, "requestData");

            string ctxUser;
            
            var builder = new StringBuilder();            
            if(requestData.Headers.TryGetValue("x-ads-ctx-user", out ctxUser))
            {
                builder.AppendFormat("{0}-", ctxUser);
            }

            // For example, user "u1", method GET and Accept "application/json" give
            // "u1-GET-<uri>-application/json", and without either header the key is just
            // "GET-<uri>".
            builder.AppendFormat("{0}-{1}", requestData.Method, requestData.RequestUri);

            string acceptHeader;
            if (requestData.Headers.TryGetValue("Accept", out acceptHeader))
            {
                builder.AppendFormat("-{0}", acceptHeader);
            }

            return builder.ToString();
        }

        public string GenerateKey(HttpRequestMessage request)
        {
            Guard.IsNull(request, "request");

            var builder = new StringBuilder();

            System.Collections.Generic.IEnumerable<string> ctxUser;
            if (request.Headers.TryGetValues("x-ads-ctx-user", out ctxUser))
            {
                // Only the first value of a multi-valued user header goes into the key.
                builder.AppendFormat("{0}-", ctxUser.FirstOrDefault());
            }

            builder.AppendFormat("{0}-{1}", request.Method, request.RequestUri);

            if (request.Headers.Accept != null)
                builder.AppendFormat("-{0}", request.Headers.Accept);

            return builder.ToString();
        }
    }
}
