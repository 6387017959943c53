/*
 * Base type whose error hook receives a request and a response but changes nothing.
 */
namespace Autodesk.Dorvanex.A360Client
{
    public class AggregatedServiceResponse
    {
        internal virtual void ProcessErrorResponse(ServiceRequest request, ServiceResponse response)
        {
            if (request != null)
            { }
        }
    }
}
