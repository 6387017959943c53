/*
 * Makes a round trip through a local gateway: the flag stored on the server is read back through
 * the feature-flag client, then one analytics event is sent and the server's first stored event is
 * printed. The server lives in a using block, so it is disposed only after both calls return. The
 * exit code is 0 only when both responses have success status codes.
 */
using System;
using System.Collections.Generic;
using Autodesk.C4R.Client;
using Autodesk.C4R.Client.Analytics.Model;
using Autodesk.C4R.Client.Diagnostics;
using Autodesk.C4R.Client.FeatureFlags.Model;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Diagnostics;
using Newtonsoft.Json;

namespace Gateway
{
    /// <summary>
    ///     Starts the gateway replacement where the App.config's Gateway endpoint points, stores the flag given on the
    ///     command line in it (name, then true or false), registers the clients, asks that flag and logs one event.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var flag = args.Length > 0 ? args[0] : "sample-flag";
            var endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway");
            using (var server = new GatewayServer.Server(new UriStringBuilder(endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path).ToUri()))
            {
                // Without a second argument the flag is stored as true; otherwise bool.Parse reads
                // it and throws on anything but true or false, in any letter case.
                server.SetFlag(flag, args.Length < 2 || bool.Parse(args[1]), Settings.GeneralSettings.Constants.GetConstant("FeatureFlagNamespace").Value);
                ApplicationServices.Instance.RegisterApplication<C4RClientApplication>(new Dictionary<string, object>
                {
                    { C4RClientApplication.ContextTenantProperty, "C4R-example" },
                    { C4RClientApplication.ConsumerSourceProperty, "EXAMPLE" }
                });

                // .Result blocks until the asynchronous call completes, so the flag is read before
                // the analytics call.
                var answer = ApplicationServices.Instance.GetFeatureFlagsClient().IsEnabledAsync(new FeatureFlagsEnabledRequest(flag)).Result;
                Console.WriteLine("{0}: {1} ({2})", flag, answer.IsEnabled, (int)answer.StatusCode);

                var item = new LogItem();
                item.SetModelGuid(Guid.NewGuid().ToString());
                item.SetNumberOfElements(12);
                var logged = ApplicationServices.Instance.GetAnalyticsClient().LogAnalytics(new LogAnalyticsRequest(item)).Result;
                // Prints the numeric status, then the first event the server stored, as JSON.
                Console.WriteLine("analytics ({0}): {1}", (int)logged.StatusCode, JsonConvert.SerializeObject(server.Events[0]));
                return answer.IsSuccessStatusCode && logged.IsSuccessStatusCode ? 0 : 1;
            }
        }
    }
}
