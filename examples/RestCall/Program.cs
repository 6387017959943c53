/*
 * Fetches the one URL given on the command line and prints its status line and body. Main builds a
 * FetchClient, whose FetchAsync wraps the URL in a FetchRequest and hands it to InvokeAsync along
 * with two marshallers. The request marshaller splits the URL into the endpoint, path components
 * and query parameters, and the response marshaller copies the body text into the FetchResponse.
 * Main blocks until the response arrives and then prints it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;

namespace RestCall
{
    /// <summary>
    ///     GET of one address, as a typed request of a RestServiceClient.
    /// </summary>
    public class FetchRequest : RestServiceRequest
    {
        public FetchRequest(Uri url) { Url = url; }

        public Uri Url { get; private set; }
    }

    public class FetchResponse : RestServiceResponse
    {
        public string Body { get; set; }
    }

    public class FetchRequestMarshaller : RestServiceRequestMarshaller<FetchRequest>
    {
        public override async Task<IRequestMetadata> MarshalAsync(FetchRequest input)
        {
            // Starts from the base class's metadata, then overwrites the method and endpoint and
            // adds the path and query taken from the request's URL.
            var metadata = await base.MarshalAsync(input);
            var url = new UriStringBuilder(input.Url);
            metadata.Method = HttpMethod.Get;
            // Only the scheme, host and port go into the endpoint; the path and the query are
            // carried separately below, each piece unescaped to plain text.
            metadata.Endpoint = new Uri(input.Url.GetLeftPart(UriPartial.Authority));
            metadata.PathComponents.AddRange(url.PathComponents.Select(Uri.UnescapeDataString));
            foreach (var query in url.QueryComponents)
            {
                metadata.Parameters[Uri.UnescapeDataString(query.Key)] = Uri.UnescapeDataString(query.Value);
            }

            return metadata;
        }
    }

    public class FetchResponseMarshaller : RestServiceResponseMarshaller<FetchResponse>
    {
        protected override async Task MarshalAsync(FetchResponse output, HttpResponseMessage input)
        {
            output.Body = await input.Content.ReadAsStringAsync();
        }
    }

    /// <summary>
    ///     Retries as the httpSettings section of RestCall.exe.config says.
    /// </summary>
    public class FetchClient : RestServiceClient
    {
        public FetchClient() : base(new WebServiceClientConfig("Fetch"))
        {
        }

        public Task<FetchResponse> FetchAsync(Uri url)
        {
            return InvokeAsync(new FetchRequest(url), new FetchRequestMarshaller(), new FetchResponseMarshaller());
        }

        protected override Uri GetDefaultEndpoint()
        {
            return new Uri("http://127.0.0.1/");
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RestCall.exe <url>");
                return 2;
            }

            // new Uri throws on a relative or malformed argument, and GetResult blocks and
            // rethrows a failed call's own exception, so either case ends the program unhandled,
            // before anything is printed.
            var response = new FetchClient().FetchAsync(new Uri(args[0])).GetAwaiter().GetResult();
            Console.WriteLine("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
            Console.WriteLine(response.Body);
            // Exit code 0 means a success status, 1 means any other status, and 2 (above) means a
            // wrong argument count.
            return response.IsSuccessStatusCode ? 0 : 1;
        }
    }
}
