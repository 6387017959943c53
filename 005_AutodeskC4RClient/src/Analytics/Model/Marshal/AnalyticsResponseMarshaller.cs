/*
 * Builds an AnalyticsServiceResponse from an analytics HTTP reply without reading anything from
 * that reply.
 */
using Autodesk.Dorvanex.Net.Http;
using System.Threading.Tasks;

namespace Autodesk.C4R.Client.Analytics.Model.Marshal
{
    public class AnalyticsResponseMarshaller : RestServiceResponseMarshaller<AnalyticsServiceResponse>
    {
        protected override Task MarshalAsync(AnalyticsServiceResponse response, System.Net.Http.HttpResponseMessage httpresponse)
        {
            // Returns an already completed task, so awaiting callers continue at once.
            return Task.FromResult(0);
        }
    }
}
