using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.C4R.Client.Analytics.Model
{
    /// <summary>
    /// Simple response for analytics service. Return value has no specific meaning and may be interpreted
    /// differently from service to service.
    /// </summary>
    public class AnalyticsServiceResponse : RestServiceResponse
    {
    }
}
