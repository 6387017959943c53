/*
 * Collects a paged listing into one response by repeatedly building a request, sending it and
 * passing each returned page to a caller-supplied handler that merges it into an accumulator. The
 * three delegates are fixed at construction, and FetchAll drives the loop: it advances the start
 * offset by the page size and follows each page's NextPage link until the handler returns false.
 * CountOfFetch counts every page request made by this instance and is never reset, so it keeps
 * adding up across repeated FetchAll calls.
 */
using Autodesk.Dorvanex.A360Client.Configuration;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.A360Client
{
    internal class A360PageAggregator<_RequestType, _ResponseType>
        where _RequestType : ServiceRequest, IPageableRequest
        where _ResponseType : ServiceResponse, IPageableResponse, new()
    {
        public delegate Task<_ResponseType> SendRequestDelegate(ServiceRequest request);
        public delegate _RequestType RequestGeneratorDelegate(Uri nextPageLink, int start, int count);
        public delegate bool ResponseHandlerDelegate(_ResponseType cache, _RequestType request, _ResponseType response);

        SendRequestDelegate _sendRequest;
        RequestGeneratorDelegate _requestGenerator;
        ResponseHandlerDelegate _responseHandler;

        public int CountOfFetch { get; private set; }

        public A360PageAggregator(SendRequestDelegate sendRequest, RequestGeneratorDelegate requestGenerator, ResponseHandlerDelegate resultHandler)
        {
            if (sendRequest == null || requestGenerator == null || resultHandler == null)
            {
                throw new ArgumentNullException("Invalid Argument");
            }
            CountOfFetch = 0;
            _sendRequest = sendRequest;
            _requestGenerator = requestGenerator;
            _responseHandler = resultHandler;
        }

        public async Task<_ResponseType> FetchAll(int start = 0, int maxCount = -1)
        {
            // With the shipped paging defaults (bounds 1 to 100, default 50), the default maxCount
            // of -1 becomes 50, and so does 150; a value of 30 is kept.
            PagingElement pagingElement = A360ClientConfigurator.Section.Paging;
            // If maxCount is invalid, set it to default
            if (maxCount < pagingElement.LowerBound || maxCount > pagingElement.UpperBound)
            {
                maxCount = pagingElement.Default;
            }
            var cache = new _ResponseType();
            // The accumulator starts out as a successful response, so it reads OK unless the
            // handler changes its status.
            cache.StatusCode = HttpStatusCode.OK;

            Uri nextPageLink = null;
            do
            {
                _RequestType request = _requestGenerator(nextPageLink, start, maxCount);
                _ResponseType nextPage = await _sendRequest(request);
                CountOfFetch++;
                // The handler alone decides when to stop: the loop ends only when it returns
                // false, and any exception from sending a request propagates out of FetchAll.
                if (!_responseHandler(cache, request, nextPage))
                {
                    // Stop the iteration and the response cache is considered as the response.
                    break;
                }
                // For example, with start 0 and maxCount 50, the second request is generated with
                // start 50 and the first page's NextPage link.
                start += maxCount;
                nextPageLink = nextPage.NextPage;
            } while (true);

            return cache;
        }
    }
}
