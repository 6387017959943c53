using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Autodesk.Dorvanex.Http;
using Autodesk.Dorvanex.Net.Configuration;
using Microsoft.Practices.TransientFaultHandling;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Provides custom RetryPolicy extensions HttpClient methods.
    /// </summary>
    public static class HttpClientRetryExtensions
    {
        static HttpClientRetryExtensions()
        {
            // The overloads without options retry as the httpSettings section says.
            RetryOptions.Default = NetSettings.RetryOptions;
        }

        /// <summary>
        /// Send a DELETE request to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> DeleteWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Uses RetryOptions.Default. The request has no body, so every attempt is
            // self-contained.
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.DeleteAsync(requestUri, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a DELETE request to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> DeleteWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.DeleteAsync(requestUri, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.GetAsync(requestUri, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
            this HttpClient client,
            Uri requestUri, HttpCompletionOption completionOption,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The completion option decides whether the body is buffered before the status check,
            // or only the headers are read first.
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.GetAsync(requestUri, completionOption, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.GetAsync(requestUri, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            HttpCompletionOption completionOption,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.GetAsync(requestUri, completionOption, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PATCH request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchWithRetryAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await Autodesk.Dorvanex.Http.HttpClientRetryExtensions.BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () =>
                {
                    // The request is created inside the delegate so each retry sends a new
                    // message, with a new copy of the buffered content.
                    var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = createContent() };

                    return client.SendAsync(request, cancellationToken);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PATCH request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchWithRetryAsync(this HttpClient client, Uri requestUri, HttpContent content, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await Autodesk.Dorvanex.Http.HttpClientRetryExtensions.BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () =>
                {
                    // A new message is created per attempt, wrapping a new copy of the content.
                    var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = createContent() };

                    return client.SendAsync(request, cancellationToken);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PATCH request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            MediaTypeFormatter formatter,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () =>
                {
                    // Content is serialized from the value on each attempt, so retries do not
                    // depend on a stream that has already been consumed.
                    var content = new ObjectContent<T>(value, formatter);
                    var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

                    return client.SendAsync(request, cancellationToken);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PATCH request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            MediaTypeFormatter formatter,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () =>
                {
                    // New ObjectContent per attempt using the caller's formatter.
                    var content = new ObjectContent<T>(value, formatter);
                    var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

                    return client.SendAsync(request, cancellationToken);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PATCH request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchAsJsonWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () =>
                {
                    // A new default JSON formatter and content are created per attempt.
                    var content = new ObjectContent<T>(value, CreateDefaultJsonFormatter());
                    var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

                    return client.SendAsync(request, cancellationToken);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PATCH request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchAsJsonWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () =>
                {
                    // Same per-attempt construction as the overload without retry options.
                    var content = new ObjectContent<T>(value, CreateDefaultJsonFormatter());
                    var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

                    return client.SendAsync(request, cancellationToken);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a POST request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PostWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            HttpContent content,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await Autodesk.Dorvanex.Http.HttpClientRetryExtensions.BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.PostAsync(requestUri, createContent(), cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a POST request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PostWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            HttpContent content,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await Autodesk.Dorvanex.Http.HttpClientRetryExtensions.BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.PostAsync(requestUri, createContent(), cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a POST request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PostWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            MediaTypeFormatter formatter,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.PostAsync(requestUri.ToString(), value, formatter, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a POST request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PostWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            MediaTypeFormatter formatter,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.PostAsync(requestUri.ToString(), value, formatter, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a POST request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PostAsJsonWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.PostAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a POST request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PostAsJsonWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.PostAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PUT request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PutWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            HttpContent content,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await Autodesk.Dorvanex.Http.HttpClientRetryExtensions.BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.PutAsync(requestUri, createContent(), cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PUT request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PutWithRetryAsync(
            this HttpClient client,
            Uri requestUri,
            HttpContent content,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await Autodesk.Dorvanex.Http.HttpClientRetryExtensions.BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.PutAsync(requestUri, createContent(), cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PUT request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PutWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            MediaTypeFormatter formatter,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.PutAsync(requestUri.ToString(), value, formatter, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PUT request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PutWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            MediaTypeFormatter formatter,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.PutAsync(requestUri.ToString(), value, formatter, cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PUT request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PutAsJsonWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                RetryOptions.Default,
                cancellationToken,
                () => client.PutAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a PUT request with a cancellation token to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<HttpResponseMessage> PutAsJsonWithRetryAsync<T>(
            this HttpClient client,
            Uri requestUri,
            T value,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.PutAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken))
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a custom request with a cancellation token to the specified Uri as an asynchronous operation
        /// with default number of retry and interval
        /// </summary>
        public static Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client,
            Func<HttpRequestMessage> buildRequest,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Buffers the full response content and uses the default retry options.
            return SendWithRetryAsync(
                client,
                buildRequest,
                HttpCompletionOption.ResponseContentRead,
                RetryOptions.Default,
                cancellationToken);
        }

        /// <summary>
        /// Send a custom request with a cancellation token to the specified Uri as an asynchronous operation
        /// with default number of retry and interval
        /// </summary>
        public static Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client,
            Func<HttpRequestMessage> buildRequest,
            HttpCompletionOption completionOption,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendWithRetryAsync(
                client,
                buildRequest,
                completionOption,
                RetryOptions.Default,
                cancellationToken);
        }

        /// <summary>
        /// Send a custom request with a cancellation token to the specified Uri as an asynchronous operation
        /// </summary>
        public static Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client,
            Func<HttpRequestMessage> buildRequest,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendWithRetryAsync(
                client,
                buildRequest,
                HttpCompletionOption.ResponseContentRead,
                retryOptions,
                cancellationToken);
        }

        /// <summary>
        /// Send a custom request with a cancellation token to the specified Uri as an asynchronous operation
        /// </summary>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client,
            Func<HttpRequestMessage> buildRequest,
            HttpCompletionOption completionOption,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () =>
                {
                    // The builder runs on every attempt, so it must return a new
                    // HttpRequestMessage each time, because a request message cannot be sent
                    // twice.
                    var request = buildRequest();
                    return client.SendAsync(request, completionOption, cancellationToken);
                })
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Send a custom request with a cancellation token to the specified Uri as an asynchronous operation
        /// </summary>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client,
            Func<Task<HttpRequestMessage>> buildRequest,
            HttpCompletionOption completionOption,
            RetryOptions retryOptions,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                async () =>
                {
                    // Awaiting the builder inside the retried delegate means an asynchronously
                    // built request, such as one that needs a fresh token, is rebuilt on every
                    // attempt.
                    var request = await buildRequest().ConfigureAwait(false);
                    return await client.SendAsync(request, completionOption, cancellationToken).ConfigureAwait(false);
                })
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Create a <see cref="RetryPolicy"/> from the supplied settings
        /// </summary>
        private static RetryPolicy GetRetryPolicy(RetryOptions options)
        {
            // Set in each retry case; the default case never reads it.
            RetryStrategy retryStrategy;
            RetryPolicy retryPolicy = null;
            ITransientErrorDetectionStrategy errorDetectionStrategy;

            switch (options.RetryStrategyType)
            {
                case RetryStrategyType.ExponentialBackoff:
                    // The first argument is the strategy name and is left null. The delay grows
                    // from MinBackoff toward MaxBackoff using Backoff as the delta, for at most
                    // RetryCount retries. FirstFastRetry makes the first retry happen with no
                    // delay.
                    retryStrategy = new ExponentialBackoff(
                        null,
                        options.RetryCount,
                        options.MinBackoff,
                        options.MaxBackoff,
                        options.Backoff,
                        options.FirstFastRetry);

                    // The custom HTTP detection strategy is used only when no
                    // TransientErrorDetectionStrategy is supplied; a supplied one is used as it is.
                    errorDetectionStrategy = options.TransientErrorDetectionStrategy == null
                        ? new HttpTransientErrorDetectionStrategy(options)
                        : options.TransientErrorDetectionStrategy;

                    retryPolicy = new RetryPolicy(errorDetectionStrategy, retryStrategy);
                    break;

                case RetryStrategyType.Fixed:
                    // Every retry waits the same RetryInterval, up to RetryCount retries. For
                    // example, a count of 3 and an interval of 1s give up to 4 attempts about 1s
                    // apart.
                    retryStrategy = new FixedInterval(
                        null,
                        options.RetryCount,
                        options.RetryInterval,
                        options.FirstFastRetry);

                    // Same selection as the exponential case: the HTTP strategy is used only when
                    // none is supplied.
                    errorDetectionStrategy = options.TransientErrorDetectionStrategy == null
                        ? new HttpTransientErrorDetectionStrategy(options)
                        : options.TransientErrorDetectionStrategy;

                    retryPolicy = new RetryPolicy(errorDetectionStrategy, retryStrategy);
                    break;

                case RetryStrategyType.Progressive:
                    // The wait starts at RetryInterval and grows by RetryIncrement each retry. For
                    // example, 1s and 2s give waits of 1s, 3s and 5s for a count of 3.
                    retryStrategy = new Incremental(
                        null,
                        options.RetryCount,
                        options.RetryInterval,
                        options.RetryIncrement,
                        options.FirstFastRetry);

                    // Same selection as the other cases.
                    errorDetectionStrategy = options.TransientErrorDetectionStrategy == null
                        ? new HttpTransientErrorDetectionStrategy(options)
                        : options.TransientErrorDetectionStrategy;

                    retryPolicy = new RetryPolicy(errorDetectionStrategy, retryStrategy);
                    break;

                default:
                    // Any other strategy type, including the none setting, gives a single attempt
                    // with no retry.
                    retryPolicy = RetryPolicy.NoRetry;
                    break;
            }

            return retryPolicy;
        }

        /// <summary>
        /// A core method that handles sending request messages.
        /// It will automatically resend failed requests
        /// based on the retry rules and intervals set in the RetryPolicy.
        /// </summary>
        private static async Task<HttpResponseMessage> SendRequestAsync(
            RetryOptions retryOptions,
            CancellationToken cancellationToken,
            Func<Task<HttpResponseMessage>> clientRequest)
        {
            // Checked before GetRetryPolicy, which reads options.RetryStrategyType and would
            // otherwise fail on null options.
            Guard.IsNull(retryOptions, "retryOptions");

            // A new policy is built on every call, so changes to the options object affect only
            // later requests.
            RetryPolicy retryPolicy = GetRetryPolicy(retryOptions);
            // Stays null only if an exception other than HttpResponseException escapes, and in
            // that case nothing is returned.
            HttpResponseMessage result = null;

            try
            {
                // The cancellation token is passed both to the policy, which can stop waiting
                // between attempts, and to each HttpClient call.
                result = await retryPolicy
                    .ExecuteAsync(async () =>
                    {
                        // Each attempt calls the delegate again, so request messages and content
                        // built inside it are fresh per attempt. Overloads that take
                        // caller-supplied HttpContent send a new copy of it on every attempt.
                        HttpResponseMessage response = await clientRequest().ConfigureAwait(false);

                        if (!response.IsSuccessStatusCode)
                        {
                            // Turning a non-success status into an exception is what lets the
                            // retry policy see it; the error detection strategy decides whether
                            // that status counts as transient and is retried.
                            throw new HttpResponseException(response);
                        }

                        return response;
                    }, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (HttpResponseException httpException)
            {
                // A non-success response that is not retried, or that is still failing after the
                // last retry, is returned to the caller instead of being thrown. Other exceptions,
                // including cancellation, still propagate.
                result = httpException.Response;
            }

            return result;
        }

        private static JsonMediaTypeFormatter CreateDefaultJsonFormatter()
        {
            JsonMediaTypeFormatter formatter = new JsonMediaTypeFormatter();
            // Applies the project's shared serializer settings so JSON bodies match the rest of
            // the application.
            Serialization.SetDefaultJsonSerializerSettings(formatter);
            return formatter;
        }
    }
}
