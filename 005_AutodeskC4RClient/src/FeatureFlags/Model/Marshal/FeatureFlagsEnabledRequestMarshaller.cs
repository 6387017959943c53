/*
 * Turns a flag check into a GET request. After the base marshaller fills the common metadata, the
 * path becomes featureflags/{flag name}, a namespace goes into a header when given, and a default
 * result goes into a query parameter when set.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.C4R.Client.FeatureFlags.Model.Marshal
{
    internal class FeatureFlagsEnabledRequestMarshaller : RestServiceRequestMarshaller<FeatureFlagsEnabledRequest>
    {
        public override async Task<IRequestMetadata> MarshalAsync(FeatureFlagsEnabledRequest input)
        {
            var requestMetadata = await base.MarshalAsync(input).ConfigureAwait(false);

            requestMetadata.Method = HttpMethod.Get;

            // path: featureflags / {feature flag name}
            requestMetadata.PathComponents.Add(FeatureFlagsConstants.FeatureFlagsRootPath);
            // A null, empty or whitespace-only namespace sends no header at all.
            if (!string.IsNullOrWhiteSpace(input.Namespace))
            {
                requestMetadata.Headers["x-ads-acm-namespace"] = input.Namespace;
            }

            // The name is trimmed, so " beta " becomes the path segment "beta".
            requestMetadata.PathComponents.Add(input.FeatureFlagName.Trim());

            if (input.DefaultResult != null)
            {
                requestMetadata.Parameters.Add(FeatureFlagsConstants.FeatureFlagDefaultResultParameter, input.DefaultResult.Value.ToString());
            }

            return requestMetadata;
        }
    }
}
