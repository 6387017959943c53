/*
 * Base classes that turn service requests into request metadata and HTTP responses into typed
 * response objects. Each base builds its own formatter collection with the default JSON serializer
 * settings, ready for subclasses to use. The request side copies every metadata entry into
 * headers. The response side creates an empty output and lets the subclass fill it only when the
 * status code indicates success.
 */
using Autodesk.Dorvanex.Http;
using System;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

using System.Net.Http;

namespace Autodesk.Dorvanex.Net.Http
{
    public abstract class RestServiceRequestMarshaller<TRequest> : IMarshaller<TRequest, IRequestMetadata> where TRequest : RestServiceRequest
    {
        public RestServiceRequestMarshaller()
        {
            Formatters = new MediaTypeFormatterCollection();
            Serialization.SetDefaultJsonSerializerSettings(Formatters.JsonFormatter);
        }

        public MediaTypeFormatterCollection Formatters { get; private set; }

        public virtual Task<IRequestMetadata> MarshalAsync(TRequest input)
        {
            RequestMetadata metadata = new RequestMetadata();
            foreach (var item in input.Metadata.Data)
            {
                // Each metadata entry becomes a header with the same key and value; no other part
                // of the metadata is set here.
                metadata.Headers.Add(item.Key, item.Value);
            }

            // The work is synchronous, so the result is wrapped in a completed task to fit the
            // async interface.
            return Task.FromResult<IRequestMetadata>(metadata);
        }
    }

    public abstract class RestServiceResponseMarshaller<TOutput> : IMarshaller<HttpResponseMessage, TOutput> where TOutput : RestServiceResponse
    {
        /// <summary>
        /// Subclasses implement this to populate the output from the response; it is only called
        /// for success status codes.
        /// </summary>
        protected abstract Task MarshalAsync(TOutput output, HttpResponseMessage input);

        public RestServiceResponseMarshaller()
        {
            Formatters = new MediaTypeFormatterCollection();
            Serialization.SetDefaultJsonSerializerSettings(Formatters.JsonFormatter);
        }

        public MediaTypeFormatterCollection Formatters { get; private set; }

        public virtual async Task<TOutput> MarshalAsync(HttpResponseMessage input)
        {
            // CreateInstance needs TOutput to have a public parameterless constructor, otherwise
            // it throws at runtime.
            var output = Activator.CreateInstance<TOutput>();
            
            // For non-success statuses the caller receives the default-constructed output and no
            // exception is raised here.
            if(input.IsSuccessStatusCode)
                await this.MarshalAsync(output, input).ConfigureAwait(false);

            return output;
        }
    }
}
