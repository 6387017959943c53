// The bridge add-in's (016) part of the example: starts the gateway replacement (stubs/GatewayServer) where the
// .config's Gateway endpoint points, with two flags of the debug window's namespace stored in it, and prints at exit
// what the replacement received.
using System;
using System.Threading;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Configuration;

namespace AddInHost
{
    internal static class Gateway
    {
        public static void Start()
        {
            var endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway");
            var server = new GatewayServer.Server(new UriStringBuilder(endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path).ToUri());
            server.SetFlag("urn:adsk.skyscraper:fs.feature:group.all1", true, "urn:adsk.skyscraper.stg1");
            server.SetFlag("urn:adsk.skyscraper:fs.feature:group.all2", false, "urn:adsk.skyscraper.stg1");
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                SpinWait.SpinUntil(() => server.Requests.Count > 0, 1000); // analytics are sent without waiting
                lock (server.Requests)
                    foreach (var r in server.Requests)
                        Console.WriteLine("Gateway received " + r.Method + " " + r.Url.PathAndQuery + " (tenant " + r.Headers["x-ads-ctx-tenant"] + ") " + r.Body);
                server.Dispose();
            };
        }
    }
}
