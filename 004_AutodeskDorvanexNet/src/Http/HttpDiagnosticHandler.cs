using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Logs every HTTP call of a service: its log item (the request's, else a new one) gets the http
    ///     facet, the duration and any error, and the metrics logger counts the call, its status and time.
    /// </summary>
    public class HttpDiagnosticHandler : DelegatingHandler
    {
        private readonly string _serviceName;

        public HttpDiagnosticHandler(string serviceName)
        {
            Guard.IsNullOrWhiteSpace(serviceName, "serviceName");
            _serviceName = serviceName;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var item = request.GetLogItem() ?? DiagnosticServices.GetNewDiagnosticItem();
            var metrics = DiagnosticServices.GetMetricsLogger();
            metrics.CountRequest(_serviceName, request.Method);
            item.SetSourceService(_serviceName);
            item.Http(request);

            var timer = Stopwatch.StartNew();
            try
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                item.Http(response);
                metrics.CountStatusCode(_serviceName, request.Method, response.StatusCode);
                metrics.TimeDuration(_serviceName, request.Method, response.StatusCode, timer.ElapsedMilliseconds);
                return response;
            }
            catch (Exception ex)
            {
                item.Error(ex);
                metrics.CountError(_serviceName, request.Method);
                throw;
            }
            finally
            {
                item.SetDuration(timer.ElapsedMilliseconds);
                DiagnosticServices.GetLogger().Debug(item);
            }
        }
    }
}
