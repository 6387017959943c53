/*
 * Fills a FeatureFlagsEnabledResponse from the JSON body of the HTTP response.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Net.Http;
using Newtonsoft.Json;

namespace Autodesk.C4R.Client.FeatureFlags.Model.Marshal
{
    internal class FeatureFlagsEnabledResponseMarshaller : RestServiceResponseMarshaller<FeatureFlagsEnabledResponse>
    {
        /// <summary>
        /// Deserializes the response body into the output object using JSON.Net.
        /// </summary>
        protected override async Task MarshalAsync(FeatureFlagsEnabledResponse output, HttpResponseMessage input)
        {
            // The whole body is read as text, since PopulateObject parses a string.
            var responseBody = await input.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Sets values on the existing output object instead of creating a new one.
            JsonConvert.PopulateObject(responseBody, output, Formatters.JsonFormatter.SerializerSettings);
        }
    }
}
