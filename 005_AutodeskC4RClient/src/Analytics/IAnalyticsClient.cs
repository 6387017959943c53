using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Net;
using Autodesk.C4R.Client.Analytics.Model;

namespace Autodesk.C4R.Client.Analytics
{
    /// <summary>
    /// Analytics interface
    /// </summary>
    public interface IAnalyticsClient: IWebServiceClient, IDisposable
    {
        /// <summary>
        /// Logs analytics using the specified request
        /// </summary>
        /// <param name="request">Log Analytics request</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The analytics service response</returns>
        Task<AnalyticsServiceResponse> LogAnalytics(LogAnalyticsRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
