/*
 * Builds the outgoing HTTP request for an analytics log: starting from the base marshaller's
 * metadata, it makes a POST whose body is the request's property dictionary, addressed under the
 * analytics path.
 */
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Autodesk.C4R.Client.Analytics.Model.Marshal
{
    public class LogAnalyticsRequestMarshaller : RestServiceRequestMarshaller<LogAnalyticsRequest>
    {
        public override async Task<IRequestMetadata> MarshalAsync(LogAnalyticsRequest request)
        {
            var metadata = await base.MarshalAsync(request).ConfigureAwait(false);
            metadata.Method = HttpMethod.Post;
            // Uses the first entry of Formatters, so the body format depends on that collection's
            // order.
            metadata.Content = new ObjectContent<Dictionary<string, object>>(request.Properties, Formatters.First());
            metadata.PathComponents.Add("analytics");
            return metadata;
        }
    }
}
