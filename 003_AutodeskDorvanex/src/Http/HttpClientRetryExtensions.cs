using Microsoft.Practices.TransientFaultHandling;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

// The typed REST client layer's retry extensions copy content with BufferContentAsync too.
[assembly: InternalsVisibleTo("Autodesk.Dorvanex.Net")]

namespace Autodesk.Dorvanex.Http
{
    /// <summary>
    /// Retry extensions on HttpClient
    /// </summary>
    public static class HttpClientRetryExtensions
    {
        /// <summary>
        /// Retry support instance method used to issue Delete operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Delete operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>        
        public static async Task<HttpResponseMessage> DeleteWithRetryAsync(
            this HttpClient client, Uri requestUri, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Uses the default exponential options. ConfigureAwait(false) keeps the continuation
            // off the caller's synchronization context, so callers that block on the task do not
            // deadlock on that context.
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.DeleteAsync(requestUri, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Delete operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Delete operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>        
        public static async Task<HttpResponseMessage> DeleteWithRetryAsync(
            this HttpClient client, Uri requestUri, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.DeleteAsync(requestUri, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Get operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Get operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
            this HttpClient client, Uri requestUri, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.GetAsync(requestUri, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Get operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Get operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="completionOption">
        /// An HttpCompletionOption value that indicates if the HTTP operation must complete as soon as the response headers are read,
        /// or wait until the entire response (including content) has been read.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>        
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
            this HttpClient client, Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The completion option only affects how each attempt reads its response. Retries and
            // status handling are the same as in the other GET overloads.
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.GetAsync(requestUri, completionOption, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Get operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Get operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
           this HttpClient client, Uri requestUri, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.GetAsync(requestUri, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Get operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Get operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="completionOption">
        /// An HttpCompletionOption value that indicates if the HTTP operation must complete as soon as the response headers are read,
        /// or wait until the entire response (including content) has been read.
        /// </param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
           this HttpClient client, Uri requestUri, HttpCompletionOption completionOption, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The caller's retry options decide the strategy, and their StatusCodeExceptions
            // decide which unsuccessful statuses are returned straight away without retrying.
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.GetAsync(requestUri, completionOption, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Patch operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Patch operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>                   
        public static async Task<HttpResponseMessage> PatchWithRetryAsync(
            this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () =>
                        {
                            // The PATCH request is built inside the delegate so that every attempt
                            // gets a new message. HttpMethod has no static PATCH member here, so
                            // the verb is created from its name. A new copy of the buffered
                            // content is attached on every attempt.
                            var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = createContent() };

                            return client.SendAsync(request, cancellationToken);
                        })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Patch operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Patch operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>     
        public static async Task<HttpResponseMessage> PatchWithRetryAsync(
            this HttpClient client, Uri requestUri, HttpContent content, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () =>
                        {
                            // As in the overload above, a new PATCH message is created for each
                            // attempt with a new copy of the buffered content.
                            var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = createContent() };

                            return client.SendAsync(request, cancellationToken);
                        })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Patch operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Patch operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="formatter">The <see cref="MediaTypeFormatter"/> to use to serialize the <paramref name="value"/>.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>           
        public static async Task<HttpResponseMessage> PatchWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () =>
                    {
                        // The ObjectContent is created for each attempt, so the value is
                        // serialized again every time the request is sent.
                        var content = new ObjectContent<T>(value, formatter);
                        // PATCH is built by hand because the client has no PatchAsync helper to
                        // call here.
                        var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

                        return client.SendAsync(request, cancellationToken);
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Patch operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Patch operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="formatter">The <see cref="MediaTypeFormatter"/> to use to serialize the <paramref name="value"/>.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>   
        public static async Task<HttpResponseMessage> PatchWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () =>
                    {
                        // A new ObjectContent per attempt means each retry writes a fresh body
                        // from the value.
                        var content = new ObjectContent<T>(value, formatter);
                        var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

                        return client.SendAsync(request, cancellationToken);
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Patch operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Patch operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>        
        public static async Task<HttpResponseMessage> PatchAsJsonWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () =>
                    {
                        // The JSON formatter is created per attempt through
                        // CreateDefaultJsonFormatter, so the shared serializer settings are
                        // applied each time.
                        var content = new ObjectContent<T>(value, CreateDefaultJsonFormatter());
                        var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

                        return client.SendAsync(request, cancellationToken);
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Patch operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Patch operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>  
        public static async Task<HttpResponseMessage> PatchAsJsonWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () =>
                    {
                        // The same per-attempt content and formatter creation as the
                        // default-policy JSON PATCH above, here under the caller's retry options.
                        var content = new ObjectContent<T>(value, CreateDefaultJsonFormatter());
                        var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

                        return client.SendAsync(request, cancellationToken);
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Post operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Post operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>       
        public static async Task<HttpResponseMessage> PostWithRetryAsync(
            this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The caller's content is buffered once and a new copy is handed to PostAsync on
            // every attempt.
            var createContent = await BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.PostAsync(requestUri, createContent(), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Post operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Post operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>          
        public static async Task<HttpResponseMessage> PostWithRetryAsync(
            this HttpClient client, Uri requestUri, HttpContent content, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A new copy of the buffered content is sent on each attempt under the caller's retry
            // options.
            var createContent = await BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.PostAsync(requestUri, createContent(), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Post operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Post operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="formatter">The <see cref="MediaTypeFormatter"/> to use to serialize the <paramref name="value"/>.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns> 
        public static async Task<HttpResponseMessage> PostWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The formatting-extension PostAsync overload used here takes the URI as a string, so
            // the Uri is converted. It builds new ObjectContent on each attempt.
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.PostAsync(requestUri.ToString(), value, formatter, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Post operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Post operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="formatter">The <see cref="MediaTypeFormatter"/> to use to serialize the <paramref name="value"/>.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>  
        public static async Task<HttpResponseMessage> PostWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The URI is converted to a string for the formatting-extension overload. The value is
            // serialized again on every attempt.
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.PostAsync(requestUri.ToString(), value, formatter, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Post operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Post operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>       
        public static async Task<HttpResponseMessage> PostAsJsonWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The JSON formatter is created inside the delegate, so each attempt gets the shared
            // default serializer settings.
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.PostAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Post operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Post operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>    
        public static async Task<HttpResponseMessage> PostAsJsonWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.PostAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Put operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Put operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>       
        public static async Task<HttpResponseMessage> PutWithRetryAsync(
            this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A new copy of the caller's buffered content is passed to every attempt.
            var createContent = await BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.PutAsync(requestUri, createContent(), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Put operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Put operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="content">The HTTP request content sent to the server.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>          
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Content", Justification = "This is HttpClient API contract")]
        public static async Task<HttpResponseMessage> PutWithRetryAsync(
            this HttpClient client, Uri requestUri, HttpContent content, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            var createContent = await BufferContentAsync(content).ConfigureAwait(false);
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.PutAsync(requestUri, createContent(), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Put operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Put operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="formatter">The <see cref="MediaTypeFormatter"/> to use to serialize the <paramref name="value"/>.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns> 
        public static async Task<HttpResponseMessage> PutWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, CancellationToken cancellationToken = default(CancellationToken))
        {
            // As with POST, the URI is converted to a string for the formatting-extension
            // overload, and content is produced fresh for each attempt.
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.PutAsync(requestUri.ToString(), value, formatter, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Put operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Put operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="formatter">The <see cref="MediaTypeFormatter"/> to use to serialize the <paramref name="value"/>.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>  
        public static async Task<HttpResponseMessage> PutWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, MediaTypeFormatter formatter, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.PutAsync(requestUri.ToString(), value, formatter, cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Put operation using default retry strategy which is exponential back off with following parameters:
        /// Retry 5 times (first retry delta 1s, wait with exponential back off delta up to 4s per iteration, max wait time between retries 60s)
        /// </summary>
        /// <param name="client">HttpClient instance to perform Put operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns> 
        public static async Task<HttpResponseMessage> PutAsJsonWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The JSON formatter is created per attempt, so the shared default serializer settings
            // apply.
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () => client.PutAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Retry support instance method used to issue Put operation using retry strategy specified by the retryPolicy
        /// </summary>
        /// <param name="client">HttpClient instance to perform Put operation</param> 
        /// <param name="requestUri">The Uri the request is sent to.</param>  
        /// <param name="value">The value of type <typeparamref name="T"/> to write into the entity body.</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> PutAsJsonWithRetryAsync<T>(
            this HttpClient client, Uri requestUri, T value, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () => client.PutAsync(requestUri.ToString(), value, CreateDefaultJsonFormatter(), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Send HttpRequestMessage and retry using default exponential backoff strategy
        /// </summary>
        /// <param name="client">HttpClient instance to send the request</param> 
        /// <param name="buildRequest">A delegate to generate the request message to be sent</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client, Func<HttpRequestMessage> buildRequest, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This is the general form that the other methods follow: a delegate sends one
            // attempt, and SendRequestAsync supplies the retries and the status handling.
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () =>
                    {
                        // buildRequest is called once per attempt and must return a new
                        // HttpRequestMessage each time. Returning a message that has already been
                        // sent makes HttpClient throw instead of retrying the request.
                        var request = buildRequest();

                        return client.SendAsync(request, cancellationToken);
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Send HttpRequestMessage and retry using default exponential backoff strategy
        /// </summary>
        /// <param name="client">HttpClient instance to send the request</param> 
        /// <param name="buildRequest">A delegate to generate the request message to be sent</param>
        /// <param name="completionOption">
        /// An HttpCompletionOption value that indicates if the HTTP operation must complete as soon as the response headers are read,
        /// or wait until the entire response (including content) has been read.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client, Func<HttpRequestMessage> buildRequest, HttpCompletionOption completionOption, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(RetryOptions.DefaultExponential, cancellationToken,
                    () =>
                    {
                        // As in the overload above, a new message is needed for each attempt. The
                        // completion option is passed through, so with ResponseHeadersRead the
                        // returned response may still be streaming its body.
                        var request = buildRequest();
                        return client.SendAsync(request, completionOption, cancellationToken);
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Send HttpRequestMessage and retry based on specified retry policy
        /// </summary>
        /// <param name="client">HttpClient instance to send the request</param> 
        /// <param name="buildRequest">A delegate to generate the request message to be sent</param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client, Func<HttpRequestMessage> buildRequest, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () =>
                    {
                        // The delegate must produce a new message on every call because a sent
                        // message cannot be sent again.
                        var request = buildRequest();

                        return client.SendAsync(request, cancellationToken);
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Send HttpRequestMessage and retry based on specified retry policy
        /// </summary>
        /// <param name="client">HttpClient instance to send the request</param> 
        /// <param name="buildRequest">A delegate to generate the request message to be sent</param>
        /// <param name="completionOption">
        /// An HttpCompletionOption value that indicates if the HTTP operation must complete as soon as the response headers are read,
        /// or wait until the entire response (including content) has been read.
        /// </param>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(
            this HttpClient client, Func<HttpRequestMessage> buildRequest, HttpCompletionOption completionOption, RetryOptions retryOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendRequestAsync(retryOptions, cancellationToken,
                    () =>
                    {
                        // A new message is built for each attempt. The completion option decides
                        // whether the body is buffered before the response is checked for success.
                        var request = buildRequest();

                        return client.SendAsync(request, completionOption, cancellationToken);
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Server errors details can be both inside the response and within the exception raised by the HttpClient.
        /// The un-success HttpReponseMessage are not in general encapsulated with HttpRequestException. So in order to 
        /// match the pattern of exception based transient fault detection to be used with TransientFaultHandling nugget
        /// HttpExceptions are being likewise thrown here if status code was un-success and the retry options did not match the code.
        /// Raising the encapsulated exception not only helps to have a clean unified logic in the TransientFaultHandling
        /// nugget but also provides richer information for diagnostics. 
        /// This will seamlessly support callers who are expecting exceptions and for callers expecting HttpRequestMessage
        /// this method will catch exceptions thrown and will send back un-success HttpRequestmessage
        /// </summary>
        /// <param name="retryOptions">Retry policy options</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        /// <param name="clientRequest">A delegate that represent call to underlying Http client</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        private static async Task<HttpResponseMessage> SendRequestAsync(
            RetryOptions retryOptions, CancellationToken cancellationToken, Func<Task<HttpResponseMessage>> clientRequest)
        {
            // retryOptions is checked before anything else because both GetRetryPolicy and the
            // per-attempt callback read it, including its StatusCodeExceptions list.
            Guard.IsNull(retryOptions, "retryOptions");
            // A new policy is built for every call, so changes made to the options object affect
            // later calls only.
            var retryPolicy = GetRetryPolicy(retryOptions);

            // This is shared with the local function below. Declaring it here, outside the try
            // block, is what lets a response from a failed final attempt be returned after the
            // exception is swallowed.
            HttpResponseMessage response = null;

            // This local function is what the retry policy runs on every attempt. It writes each
            // response into the outer variable so that the last response received survives even
            // when the policy ends by throwing.
            async Task<HttpResponseMessage> ClientRequestCallback()
            {
                // clientRequest is called again on every attempt. That is why the callers build a
                // new request message inside their delegates rather than once outside them:
                // HttpClient refuses to send the same HttpRequestMessage instance twice.
                response = await clientRequest().ConfigureAwait(false);
                // An unsuccessful status listed in StatusCodeExceptions is handed back as a normal
                // result. The policy then treats it as success, so that status is never retried
                // and never turned into an exception.
                if (!response.IsSuccessStatusCode && !retryOptions.StatusCodeExceptions.Contains(response.StatusCode))
                {
                    // The failed status becomes an HttpRequestException (unlike
                    // EnsureSuccessStatusCode, this leaves the response's content undisposed, so
                    // the last response can still be read). This lets the exception-based error
                    // detection strategy of the retry policy decide whether to try again. Whether
                    // this exception counts as transient depends on the detection strategy chosen
                    // in GetRetryPolicy.
                    throw new HttpRequestStatusException(response.StatusCode);
                }
                // Returning the same instance that was stored in the outer variable keeps the two
                // in step. The caller then gets the same object whether the policy returns
                // normally or throws.
                return response;
            }

            // When every attempt has failed, the policy rethrows the last exception. For a failed
            // status code, that exception is caught below.
            try
            {
                // The token goes to the policy as well as into each request. This lets
                // cancellation stop the waits between attempts, not just a request that is in
                // flight.
                response = await retryPolicy.ExecuteAsync(ClientRequestCallback, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                // if the status check failed, return the actual response with error code embedded.
            }

            // After a status-code failure this is the last unsuccessful response, which still
            // carries its status and content. If an HttpRequestException came from the transport
            // before any response arrived, this is whatever the variable last held, which is null
            // if no attempt produced a response. Exceptions other than HttpRequestException are
            // not caught here and reach the caller.
            return response;
        }

        /// <summary>
        /// Maps the options onto a Transient Fault Handling retry strategy. Each strategy is paired
        /// with the error detection strategy of the library's matching default policy. Any
        /// RetryStrategyType value not listed falls through to a policy that runs the request
        /// exactly once.
        /// </summary>
        private static RetryPolicy GetRetryPolicy(RetryOptions options)
        {
            // Every case that uses this variable assigns it before returning, so no initial value
            // is needed.
            RetryStrategy retryStrategy; 
            switch (options.RetryStrategyType)
            {
                case RetryStrategyType.ExponentialBackoff:
                    // The wait grows roughly exponentially with the attempt number, varied by the
                    // Backoff delta and kept between MinBackoff and MaxBackoff. The name argument
                    // is null, so the strategy is unnamed. When FirstFastRetry is true, the first
                    // retry happens without waiting.
                    retryStrategy = new ExponentialBackoff(null/*name*/, options.RetryCount, options.MinBackoff, options.MaxBackoff, options.Backoff, options.FirstFastRetry);
                    // Only the error detection strategy is borrowed from the default exponential
                    // policy. The timing comes entirely from the options.
                    return new RetryPolicy(RetryPolicy.DefaultExponential.ErrorDetectionStrategy, retryStrategy);
                case RetryStrategyType.Fixed:
                    // Every retry waits the same RetryInterval. For example, with RetryCount 3 and
                    // an interval of 2s, the waits are 2s, 2s and 2s, or 0s, 2s and 2s when
                    // FirstFastRetry is true.
                    retryStrategy = new FixedInterval(null/*name*/, options.RetryCount, options.RetryInterval, options.FirstFastRetry);
                    return new RetryPolicy(RetryPolicy.DefaultFixed.ErrorDetectionStrategy, retryStrategy);
                // RetryStrategyType.Progressive is implemented with the library's Incremental
                // strategy.
                case RetryStrategyType.Progressive:
                    // Each wait adds RetryIncrement to the previous one. For example, with
                    // RetryInterval 1s and RetryIncrement 2s, the waits are 1s, 3s, 5s and so on.
                    // A RetryCount of zero means the request is sent once with no retry.
                    retryStrategy = new Incremental(null/*name*/, options.RetryCount, options.RetryInterval, options.RetryIncrement, options.FirstFastRetry);
                    return new RetryPolicy(RetryPolicy.DefaultProgressive.ErrorDetectionStrategy, retryStrategy);
                default:
                    // An unrecognised strategy type does not throw. The request is still sent
                    // once, and failed statuses are still returned through the catch in
                    // SendRequestAsync.
                    return RetryPolicy.NoRetry;
            }
        }

        /// <summary>
        /// Reads the caller's content once and returns a factory of copies with the same headers,
        /// since a sent content can't be sent again.
        /// </summary>
        internal static async Task<Func<HttpContent>> BufferContentAsync(HttpContent content)
        {
            if (content == null)
            {
                return () => null;
            }
            var body = await content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var headers = content.Headers.ToList();
            return () =>
            {
                var copy = new ByteArrayContent(body);
                foreach (var header in headers)
                {
                    copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                return copy;
            };
        }

        /// <summary>
        /// Builds a new JSON formatter for every use. The serializer settings come from
        /// Serialization.SetDefaultJsonSerializerSettings, so every AsJson method in this class
        /// serializes the same way.
        /// </summary>
        private static JsonMediaTypeFormatter CreateDefaultJsonFormatter()
        {
            var formatter = new JsonMediaTypeFormatter();
            // The settings must be applied before the formatter is handed to ObjectContent or
            // PostAsync/PutAsync. Serialization happens later, when the content is written, and
            // uses whatever settings the formatter holds at that time.
            Serialization.SetDefaultJsonSerializerSettings(formatter);

            return formatter;
        }
    }
}
