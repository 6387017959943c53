/*
 * Sends signed HTTP GET, POST, PUT and DELETE requests to a versioning service and turns the
 * responses into typed results or exceptions. Each verb method gets an HttpClient from
 * HttpClientHelper and creates one request id. It then hands SendWithRetryAsync a factory that
 * builds a new message on each call, signing the URI with the caller's signFunc and the matching
 * ActionToSign number. The response goes through HandleHttpResponseMessage, which turns
 * cancellation and failure statuses into exceptions. Except for DELETE, the body is then read by
 * ReadAsAsync with the JSON formatter from GetJsonFormatter.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Threading;
using Autodesk.Dorvanex.Http;

namespace Autodesk.RevitServer.Versioning.Client
{
    /// <summary>
    /// The base class for all the service clients.
    /// </summary>
    internal class ServiceClientBase
    {
        #region Inner Types

        /// <summary>
        /// Action Enum (to match the Stubs)
        /// </summary>
        private enum ActionToSign
        {
            /// <summary>
            /// The verb methods cast these values to int before passing them to signFunc, so the
            /// signer sees only the numbers; renumbering a member changes what gets signed.
            /// </summary>
            Get = 0,
            Post = 1,
            Head = 2,
            Put = 3,
            Delete = 4
        }

        #endregion

        #region HTTP Handlers

        #region Get

        protected virtual async Task<T> CreateHttpGetTask<T>(Uri uri, Func<string, int, string> signFunc, CancellationToken cancellationToken)
        {
            HttpClient httpClient = HttpClientHelper.GetHttpClient();
            // The id is created outside the factory, so every message the retry helper builds for
            // this call carries the same x-ads-requestid value.
            string requestId = Guid.NewGuid().ToString();
            // Retry Policy
            var response = await httpClient.SendWithRetryAsync(
                () =>
                {
                    var m = new HttpRequestMessage(HttpMethod.Get, uri);

                    // signFunc receives the full URI string and 0 for GET. Its result must be text
                    // that AuthenticationHeaderValue.Parse accepts, such as a scheme followed by a
                    // parameter; otherwise Parse throws inside the factory.
                    string auth = signFunc(uri.ToString(), (int)ActionToSign.Get);
                    m.Headers.Add("x-ads-requestid", requestId);
                    m.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
                    return m;
                },
                VersioningClientFactory.DefaultRetryOptions,
                cancellationToken).ConfigureAwait(false);

            // The status is checked before reading, so a failing response raises an exception
            // instead of having its error body deserialized as T.
            HandleHttpResponseMessage(response, cancellationToken);

            T result = await ReadAsAsync<T>(response, cancellationToken).ConfigureAwait(false);
            return result;
        }

        #endregion Get

        #region Post

        protected virtual async Task<T> CreateHttpPostTask<S, T>(Uri uri, Func<string, int, string> signFunc, S value, CancellationToken cancellationToken)
        {
            HttpClient httpClient = HttpClientHelper.GetHttpClient();

            string requestId = Guid.NewGuid().ToString();
            // Retry Policy
            var response = await httpClient.SendWithRetryAsync(
                () =>
                {
                    var m = new HttpRequestMessage(HttpMethod.Post, uri);
                    string auth = signFunc(uri.ToString(), (int)ActionToSign.Post);
                    m.Headers.Add("x-ads-requestid", requestId);
                    m.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
                    // Content is created inside the factory, so each built message gets its own
                    // ObjectContent. It uses a plain JsonMediaTypeFormatter, not the one from
                    // GetJsonFormatter, so the request body is written without
                    // SetDefaultJsonSerializerSettings applied.
                    m.Content = new ObjectContent<S>(value, new JsonMediaTypeFormatter());
                    return m;
                },
                VersioningClientFactory.DefaultRetryOptions,
                cancellationToken).ConfigureAwait(false);

            HandleHttpResponseMessage(response, cancellationToken);

            T result = await ReadAsAsync<T>(response, cancellationToken).ConfigureAwait(false);
            return result;
        }

        #endregion

        #region Put

        protected virtual async Task<T> CreateHttpPutTask<S, T>(Uri uri, Func<string, int, string> signFunc, S value, CancellationToken cancellationToken)
        {
            HttpClient httpClient = HttpClientHelper.GetHttpClient();
            string requestId = Guid.NewGuid().ToString();
            // Retry Policy
            var response = await httpClient.SendWithRetryAsync(
                () =>
                {
                    var m = new HttpRequestMessage(HttpMethod.Put, uri);
                    string auth = signFunc(uri.ToString(), (int)ActionToSign.Put);
                    m.Headers.Add("x-ads-requestid", requestId);
                    m.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
                    m.Content = new ObjectContent<S>(value, new JsonMediaTypeFormatter());
                    return m;
                },
                VersioningClientFactory.DefaultRetryOptions,
                cancellationToken).ConfigureAwait(false);

            HandleHttpResponseMessage(response, cancellationToken);

            T result = await ReadAsAsync<T>(response, cancellationToken).ConfigureAwait(false);
            return result;
        }

        #endregion

        #region Delete

        /// <summary>
        /// The caller receives the response message itself rather than a deserialized body, and its
        /// content is left unread.
        /// </summary>
        protected virtual async Task<HttpResponseMessage> CreateHttpDeleteTask(Uri uri, Func<string, int, string> signFunc, CancellationToken cancellationToken)
        {
            HttpClient httpClient = HttpClientHelper.GetHttpClient();
            string requestId = Guid.NewGuid().ToString();
            // Retry Policy
            var response = await httpClient.SendWithRetryAsync(
                () =>
                {
                    var m = new HttpRequestMessage(HttpMethod.Delete, uri);
                    string auth = signFunc(uri.ToString(), (int)ActionToSign.Delete);
                    m.Headers.Add("x-ads-requestid", requestId);
                    m.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
                    return m;
                },
                VersioningClientFactory.DefaultRetryOptions,
                cancellationToken).ConfigureAwait(false);

            HandleHttpResponseMessage(response, cancellationToken);

            return response;
        }
        #endregion

        /// <summary>
        /// Cancellation is checked before the status, so a cancelled token raises
        /// OperationCanceledException even when the response was successful.
        /// </summary>
        protected void HandleHttpResponseMessage(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException)
            {
                // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx status,
                // which is replaced with the service exception carrying that code; for example, a
                // 404 reply arrives here with StatusCode NotFound.
                throw Exceptions.HttpRequestStatus(response.StatusCode);
            }
            catch (OperationCanceledException)
            {
                //throw task cancelled exception if cancellation requested.
                throw;
            }
            catch (Exception)
            {
                // Any other failure ends up here. For example, a null response makes
                // EnsureSuccessStatusCode throw NullReferenceException, which becomes this
                // InvalidOperation error.
                throw Exceptions.InvalidOperation("Error with ReadAsync");
            }
        }

        /// <summary>
        /// Any failure while reading, such as malformed JSON or a content type that no supplied
        /// formatter handles, is replaced with the same InvalidOperation error used by
        /// HandleHttpResponseMessage.
        /// </summary>
        protected virtual async Task<T> ReadAsAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            T result;
            try
            {
                result = await response.Content.ReadAsAsync<T>(GetFormatters())
                                .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception)
            {
                throw Exceptions.InvalidOperation("Error with ReadAsync");
            }
            return result;
        }

        #endregion

        #region Utility functions

        protected IEnumerable<MediaTypeFormatter> GetFormatters()
        {
            // A new list holding a single configured JSON formatter is built on each call, so only
            // JSON bodies can be read.
            return new List<MediaTypeFormatter> { GetJsonFormatter() };
        }

        /// <summary>
        /// Gets the json formatter.
        /// </summary>
        /// <returns></returns>
        protected MediaTypeFormatter GetJsonFormatter()
        {
            var result = new JsonMediaTypeFormatter();
            // Applies the library's default serializer settings to the formatter, so response
            // bodies are deserialized with those settings instead of the formatter's defaults.
            Autodesk.Dorvanex.Http.Serialization.SetDefaultJsonSerializerSettings(result);
            return result;
        }
        #endregion
    }
}
