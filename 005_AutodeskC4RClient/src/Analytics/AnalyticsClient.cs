using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net;
using Autodesk.C4R.Client.Analytics.Model;
using Autodesk.C4R.Client.Analytics.Model.Marshal;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.C4R.Client.Analytics
{
    /// <summary>
    /// Client for the C4R Analytics service. Service used for quick productivity queries on specific
    /// C4R services. The API & objects were designed with Simple Document Generation in mind, but
    /// can be generically parameterized for any other service.
    /// </summary>
    internal class AnalyticsClient : RestServiceClientBase, IAnalyticsClient
    {
        /// <summary>
        /// All identifying metadata is passed through to the base class; this client adds only the
        /// endpoint and the marshallers.
        /// </summary>
        public AnalyticsClient(IWebServiceClientConfig config, IWebServiceCredentials credentials,
                               IWebServiceRequestSigner signer, string contextTenenant, string consumerSource)
            : base(config, credentials, signer, contextTenenant, consumerSource) { }

        /// <summary>
        /// Send the analytics log item to the collecting service. Note that most sevices will probably
        /// fire off the request asynchronously without blocking the calling thread. However, unless you
        /// are using background threads, this will potentially block the UI thread for a few milliseconds.
        /// </summary>
        /// <param name="request">
        /// Analytics log request. If too many properties are specified, the server may simply ignore them.
        /// </param>
        /// <param name="cancellationToken">
        /// Use this objects to cancel an in-progress request. In most service usages you'll just use the default.
        /// </param>
        /// <returns>
        /// Analytics request response.
        /// </returns>
        public async Task<AnalyticsServiceResponse> LogAnalytics(LogAnalyticsRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Marshallers are created per call, so concurrent calls share no marshalling state.
            var marshaller = new LogAnalyticsRequestMarshaller();
            var responseMarshaller = new AnalyticsResponseMarshaller();
            // ConfigureAwait(false) keeps the continuation off the caller's context, so a caller
            // blocking on the task from the UI thread does not deadlock here.
            var response = await InvokeAsync(request, marshaller, responseMarshaller, cancellationToken).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Used when the configuration supplies no endpoint of its own.
        /// </summary>
        protected override Uri GetDefaultEndpoint()
        {
            return new Uri("https://skyscraper.services.example/");
        }
    }
}
