/*
 * Builds the process-wide HTTP clients and a delegating handler that logs each call. Two shared
 * clients are created once: one uses the default cache policy and one forces a reload. Both carry
 * the same User-Agent product entries, which are kept in a concurrent map that callers can add to
 * at any time. Every request through either client passes the diagnostic handler, which tags it
 * with a fresh correlation id, times it, and writes one debug log entry whether it succeeded or
 * threw.
 */
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Http;
using Autodesk.Dorvanex.Net.Http;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.RevitServer.Management.Client;

public static class HttpClientHelper
{
    /// <summary>
    /// Static field initializers run before this body, so productInfoMap already exists when the
    /// assembly entries are added.
    /// </summary>
    static HttpClientHelper()
    {
        HttpClient = CreateHttpClient(CreateDiagnosticHandler(), RequestCacheLevel.Default);
        RefreshCacheHttpClient = CreateHttpClient(CreateDiagnosticHandler(), RequestCacheLevel.Reload);

        var assembly = Assembly.GetExecutingAssembly();
        if (assembly != null)
        {
            var assemblyName = assembly.GetName();
            // Keyed by the assembly's full name. If the entry assembly is this same assembly, the
            // second GetOrAdd finds the key and nothing is added twice.
            productInfoMap.GetOrAdd(assemblyName.FullName, new ProductInfoHeaderValue(assemblyName.Name, assemblyName.Version.ToString()));
        }

        assembly = Assembly.GetEntryAssembly();
        if (assembly != null)
        {
            var assemblyName = assembly.GetName();
            productInfoMap.GetOrAdd(assemblyName.FullName, new ProductInfoHeaderValue(assemblyName.Name, assemblyName.Version.ToString()));
        }

        UpdateProductInfoHeaders();
    }

    public static void AddProductInformation(string name, string version)
    {
        Guard.IsNullOrWhiteSpace(name, nameof(name));
        Guard.IsNullOrWhiteSpace(version, nameof(version));

        // The key is the plain concatenation of name and version. For example, name "ab" with
        // version "1" and name "a" with version "b1" both give key "ab1", and only the first one
        // is kept.
        productInfoMap.GetOrAdd(name + version, new ProductInfoHeaderValue(name, version));
        UpdateProductInfoHeaders();
    }

    public static HttpClient HttpClient { get; }
    public static HttpClient RefreshCacheHttpClient { get; }

    private static readonly ConcurrentDictionary<string, ProductInfoHeaderValue> productInfoMap = new ConcurrentDictionary<string, ProductInfoHeaderValue>();
    /// <summary>
    /// Copies into each client's User-Agent only the map values it does not yet contain. Repeated
    /// calls therefore add nothing twice, and both clients end up with the same set of products.
    /// </summary>
    private static void UpdateProductInfoHeaders()
    {
        foreach (var headerValue in productInfoMap.Values.Where(x => !HttpClient.DefaultRequestHeaders.UserAgent.Contains(x)))
        {
            HttpClient.DefaultRequestHeaders.UserAgent.Add(headerValue);
        }

        foreach (var headerValue in productInfoMap.Values.Where(x => !RefreshCacheHttpClient.DefaultRequestHeaders.UserAgent.Contains(x)))
        {
            RefreshCacheHttpClient.DefaultRequestHeaders.UserAgent.Add(headerValue);
        }
    }

    private static ManagementClientDiagnosticHandler CreateDiagnosticHandler()
    {
        return new ManagementClientDiagnosticHandler("management-service", ApplicationServices.Context, ApplicationServices.Context.GetLogger());
    }

    public static HttpClient CreateHttpClient(DelegatingHandler delegatingHandler, RequestCacheLevel cacheLevel)
    {
        // The cache level decides whether the client may answer from the cache (Default) or must
        // fetch again from the server (Reload).
        var wrh = new WebRequestHandler
        {
            CachePolicy = new RequestCachePolicy(cacheLevel)
        };
        // The delegating handler is placed in front of the web request handler, so it sees every
        // request before it goes out.
        var httpClient = HttpClientFactory.Create(wrh, delegatingHandler);
        // Turning off Expect: 100-continue sends request bodies at once, without waiting for an
        // interim response first.
        httpClient.DefaultRequestHeaders.ExpectContinue = false;
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        return httpClient;
    }
}

/// <summary>
/// Pipeline stage that adds a correlation header to each outgoing request and logs its timing,
/// request, response and any error.
/// </summary>
public class ManagementClientDiagnosticHandler : DelegatingHandler
{
    private readonly ILog _logger;
    private readonly string _serviceName;
    private readonly IExecutionContext _context;

    public ManagementClientDiagnosticHandler(string serviceName, IExecutionContext context, ILog logger)
    {
        Guard.IsNullOrWhiteSpace(serviceName, nameof(serviceName));
        Guard.IsNull(logger, nameof(logger));
        Guard.IsNull(context, nameof(context));

        _logger = logger;
        _serviceName = serviceName;
        _context = context;
    }

    /// <summary>
    /// Logging happens in finally, so a cancelled or failed send is still logged. The original
    /// exception is rethrown with throw, which keeps its stack trace.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        HttpResponseMessage response = null;
        Exception exception = null;

        // A new id for every send. The same value goes into the header and into the log's
        // correlation_id, so the two can be matched.
        var correlationId = Guid.NewGuid().ToString();
        request.Headers.Add("x-ads-correlation-id", correlationId);

        var timer = Stopwatch.StartNew();
        try
        {
            response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return response;
        }
        catch (Exception e)
        {
            // Only the innermost exception is kept for the log; the caller still receives the full
            // one.
            exception = e.GetBaseException();
            throw;
        }
        finally
        {
            timer.Stop();
            var dur = timer.ElapsedMilliseconds;

            var logItem = _context.GetNewLogItem();
            logItem.SetContextCall(_serviceName);
            logItem.Properties["correlation_id"] = correlationId;
            logItem.SetDuration(dur);

            logItem.SetSourceService(_serviceName);
            logItem.Http(request);
            // The response is null when the send threw, so only the request and the error are
            // logged in that case.
            if (response != null)
            {
                logItem.Http(response);
            }

            if (exception != null)
            {
                logItem.Error(exception);
            }

            _logger.Debug(logItem);
        }
    }
}
