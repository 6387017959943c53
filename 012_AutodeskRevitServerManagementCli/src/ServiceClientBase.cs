/*
 * Sends this client's HTTP calls. Each Create*Task method builds its request message inside a
 * factory that it passes to SendWithRetryAsync. The factory tags the message with a fresh request
 * id and the request's extra headers, runs the optional before-send hook, and then signs it.
 * HandleHttpResponseMessage checks the response and turns failures into the library's exceptions.
 * For GET, POST and PUT, ReadAsAsync then reads the body as T. The hook, the signer and the retry
 * options are static members read from ManagementClientFactory on every send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Http;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    ///     Request signing delegate type.
    /// </summary>
    public delegate AuthenticationHeaderValue SignRequestMethod(IRequest request);

    /// <summary>
    ///     Called when a requiest is about to be sent.
    /// </summary>
    /// <param name="httpRequest"></param>
    public delegate void BeforeSendRequestMethod(HttpRequestMessage httpRequest);

    /// <summary>
    ///     The service client base.
    /// </summary>
    internal class ServiceClientBase
    {
        /// <summary>
        ///     Sign the HTTP request.
        /// </summary>
        /// <param name="httpRequest">HTTP request to be signed.</param>
        /// <param name="request">information need to construct the signature string.</param>
        protected void SignRequest(HttpRequestMessage httpRequest, IRequest request)
        {
            // Signing is optional: if no signer is set, or the signer returns null, the message
            // goes out without an Authorization header from this method.
            if (ManagementClientFactory.SignRequest != null)
            {
                var signature = ManagementClientFactory.SignRequest(request);
                if (signature != null)
                {
                    // This runs after BeforeSendRequest, so a non-null signature replaces any
                    // Authorization header the hook may have set.
                    httpRequest.Headers.Authorization = signature;
                }
            }
        }

        /// <summary>
        /// Lets the caller inspect or change each outgoing message before it is signed; it does
        /// nothing while ManagementClientFactory.BeforeSendRequest is null.
        /// </summary>
        protected void BeforeSendRequest(HttpRequestMessage httpRequest)
        {
            if (ManagementClientFactory.BeforeSendRequest != null)
            {
                ManagementClientFactory.BeforeSendRequest(httpRequest);
            }
        }

        /// <summary>
        /// This GET always uses the caching client; call the three-argument overload with skipCache
        /// true to go through RefreshCacheHttpClient instead.
        /// </summary>
        protected virtual async Task<T> CreateHttpGetTask<T>(IRequest request, CancellationToken cancellationToken)
            => await CreateHttpGetTask<T>(request, cancellationToken, false).ConfigureAwait(false);

        protected virtual async Task<T> CreateHttpGetTask<T>(IRequest request, CancellationToken cancellationToken, bool skipCache)
        {
            var response = await (skipCache ? HttpClientHelper.RefreshCacheHttpClient : HttpClientHelper.HttpClient).SendWithRetryAsync(() =>
            {
                // An HttpRequestMessage cannot be sent more than once, so the factory builds a new
                // message, with a new request id, each time it is invoked. A null Headers is
                // treated as no extra headers.
                var httpRequest = CreateRequestMessage(
                    HttpMethod.Get, request.UnsignedUri, request.Headers ?? Enumerable.Empty<KeyValuePair<string, string>>());
                this.BeforeSendRequest(httpRequest);
                this.SignRequest(httpRequest, request);
                return httpRequest;
            }, ManagementClientFactory.DefaultRetryOptions, cancellationToken).ConfigureAwait(false);

            this.HandleHttpResponseMessage(response, cancellationToken);
            return await ReadAsAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        private HttpRequestMessage CreateRequestMessage(HttpMethod method, Uri uri, IEnumerable<KeyValuePair<string, string>> headers)
        {
            var message = new HttpRequestMessage(method, uri);
            // Each message gets its own GUID as request id. The request's headers are added next
            // to it and do not replace it. Headers.Add throws for names that are not allowed on
            // request headers, such as content headers.
            message.Headers.Add("x-ads-requestid", Guid.NewGuid().ToString());
            foreach (var header in headers)
            {
                message.Headers.Add(header.Key, header.Value);
            }
            return message;
        }

        protected virtual async Task<T> CreateHttpPostTask<T>(IRequest request, T value,
            CancellationToken cancellationToken)
        {
            var response =
                await HttpClientHelper.HttpClient.SendWithRetryAsync(() =>
                    {
                        var httpRequest = CreateRequestMessage(
                            HttpMethod.Post, request.UnsignedUri, request.Headers ?? Enumerable.Empty<KeyValuePair<string, string>>());
                        // The body is written with a new default JsonMediaTypeFormatter, not the
                        // one from GetJsonFormatter that is used to read responses.
                        httpRequest.Content = new ObjectContent<T>(value, new JsonMediaTypeFormatter());
                        this.BeforeSendRequest(httpRequest);
                        this.SignRequest(httpRequest, request);
                        return httpRequest;
                    }, ManagementClientFactory.DefaultRetryOptions, cancellationToken)
                    .ConfigureAwait(false);

            this.HandleHttpResponseMessage(response, cancellationToken);
            return await ReadAsAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        protected virtual async Task<T> CreateHttpPutTask<T>(IRequest request, T value,
            CancellationToken cancellationToken)
        {
            var response =
                await HttpClientHelper.HttpClient.SendWithRetryAsync(() =>
                    {
                        var httpRequest = CreateRequestMessage(
                            HttpMethod.Put, request.UnsignedUri, request.Headers ?? Enumerable.Empty<KeyValuePair<string, string>>());
                        httpRequest.Content = new ObjectContent<T>(value, new JsonMediaTypeFormatter());
                        this.BeforeSendRequest(httpRequest);
                        this.SignRequest(httpRequest, request);
                        return httpRequest;
                    }, ManagementClientFactory.DefaultRetryOptions, cancellationToken)
                    .ConfigureAwait(false);

            this.HandleHttpResponseMessage(response, cancellationToken);
            return await ReadAsAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        protected virtual async Task<HttpResponseMessage> CreateHttpDeleteTask(IRequest request, CancellationToken cancellationToken)
        {
            var response = await
                HttpClientHelper.HttpClient.SendWithRetryAsync(
                    () =>
                    {
                        var httpRequest =
                            CreateRequestMessage(HttpMethod.Delete, request.UnsignedUri, request.Headers ?? Enumerable.Empty<KeyValuePair<string, string>>());
                        this.BeforeSendRequest(httpRequest);
                        this.SignRequest(httpRequest, request);
                        return httpRequest;
                    }, ManagementClientFactory.DefaultRetryOptions, cancellationToken)
                .ConfigureAwait(false);

            this.HandleHttpResponseMessage(response, cancellationToken);
            // Unlike the other verbs, the body is not read here; the successful response itself is
            // returned to the caller.
            return response;
        }

        protected void HandleHttpResponseMessage(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation is checked first, so a cancelled token raises
                // OperationCanceledException even when the status code was a success.
                cancellationToken.ThrowIfCancellationRequested();
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException)
            {
                // A non-success status, for example 404, is passed as HttpStatusCode.NotFound to
                // build the library's status exception.
                throw Exceptions.HttpRequestStatus(response.StatusCode);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Any other failure, such as no response at all, is rethrown as InvalidOperation.
                throw Exceptions.InvalidOperation("Error with ReadAsync");
            }
        }

        protected virtual async Task<T> ReadAsAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            try
            {
                // Any failure while reading or deserializing, including cancellation of the read,
                // is rethrown as the same InvalidOperation exception, and the original exception
                // is not passed on.
                var result = await response.Content.ReadAsAsync<T>(this.GetFormatters(), cancellationToken).ConfigureAwait(false);
                return result;
            }
            catch (Exception)
            {
                throw Exceptions.InvalidOperation("Error with ReadAsync");
            }
        }

        protected IEnumerable<MediaTypeFormatter> GetFormatters()
        {
            return new List<MediaTypeFormatter>() { this.GetJsonFormatter() };
        }

        protected MediaTypeFormatter GetJsonFormatter()
        {
            // A new formatter is built on each call and given the library's default serializer
            // settings before it is used.
            var jsonFormatter = new JsonMediaTypeFormatter();
            Autodesk.Dorvanex.Http.Serialization.SetDefaultJsonSerializerSettings(jsonFormatter);
            return jsonFormatter;
        }
    }
}
