/*
 * Starts the bridge add-in through this project's Host class and checks what it sends to a Server
 * listening at the Gateway endpoint from the settings. The static constructor writes the
 * upiconfig.xml version file beside the add-in before any test starts it. Gateway is static and
 * shared by all tests. Sent records the request count before an action, so only requests made by
 * that action are returned. Startup registers a signer and credentials in ApplicationServices'
 * Unity container under names the tests resolve. The flag test disposes Gateway and replaces it,
 * so later tests reach a new server on the same endpoint.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Autodesk.C4R.Client.Analytics;
using Autodesk.C4R.Client.FeatureFlags;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Net;
using Autodesk.Revit.C4R;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Collaborate;
using Autodesk.Revit.SSONET;
using Autodesk.Revit.UI;
using GatewayServer;
using Newtonsoft.Json;
using SkyscraperClientHost.Model;
using SkyscraperClientHost.ViewModel;
using Unity;
using Xunit;

namespace SkyscraperClientHost.Tests
{
    /// <summary>The bridge started by the host stand-in, against the gateway replacement where the App.config points.</summary>
    public class BridgeTests
    {
        private static readonly EndpointElement Endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway");
        /// <summary>
        /// Not readonly because the flag test disposes it and assigns a new server.
        /// </summary>
        private static Server Gateway = NewGateway();

        static BridgeTests()
        {
            // The version file beside the add-in, read once, when the clients are made.
            Directory.CreateDirectory(Path.Combine(Host.Folder, "UPI"));
            // The build entry names Newtonsoft.Json.dll, and that file's version ends up in the
            // tenant header the startup test checks.
            File.WriteAllText(Path.Combine(Host.Folder, "UPI", "upiconfig.xml"),
                "<upi><upi_element><k value='release'/><v value='2019'/><k value='master'/><v value=' '/>" +
                "<k value='build'/><v><s name='FileAttributeReader' path='Newtonsoft.Json.dll'/></v></upi_element></upi>");
        }

        private static Server NewGateway()
        {
            return new Server(new UriStringBuilder(Endpoint.Scheme, Endpoint.Host, Endpoint.Port, Endpoint.Path).ToUri());
        }

        /// <summary>The requests the replacement received for the action (analytics are sent without waiting).</summary>
        private static Server.Request[] Sent(Action action)
        {
            int before = Gateway.Requests.Count;
            action();
            // Waits up to 5 s for at least one new request, because analytics are posted without
            // waiting. If none arrives, an empty array comes back and the callers' [0] fails the
            // test.
            SpinWait.SpinUntil(() => Gateway.Requests.Count > before, 5000);
            // Takes the lock on the request list while copying the entries added since the count
            // was taken.
            lock (Gateway.Requests) return Gateway.Requests.Skip(before).ToArray();
        }

        private static Host Started()
        {
            var host = new Host();
            Assert.Equal(Result.Succeeded, host.Start());
            return host;
        }

        [Fact]
        public void Startup_registers_signer_credentials_clients_and_itself_or_fails_saying_why()
        {
            Started();
            var container = ApplicationServices.Instance.Container;
            var signer = container.Resolve<IWebServiceRequestSigner>(FeatureFlagsConstants.FeatureFlagsSigner);
            Assert.Equal("SSOSigner", signer.GetType().Name);
            // The analytics signer resolves to the same instance as the feature-flags signer.
            Assert.Same(signer, container.Resolve<IWebServiceRequestSigner>(AnalyticsConstants.AnalyticsSigner));
            Assert.IsType<NullCredentials>(container.Resolve<IWebServiceCredentials>(FeatureFlagsConstants.FeatureFlagsCredentials));
            Assert.IsType<NullCredentials>(container.Resolve<IWebServiceCredentials>(AnalyticsConstants.AnalyticsCredentials));
            Gateway.SetFlag("startup", true, "ns");
            // [0] is the request the flag question caused, even though the user id is empty.
            Server.Request asked = Sent(() => Assert.True(Skyscraper.IsEnabled("startup", "ns", "", false)))[0];
            string build = FileVersionInfo.GetVersionInfo(Path.Combine(Host.Folder, "Newtonsoft.Json.dll")).FileVersion;
            // The header combines the release from upiconfig.xml with the file version of the DLL
            // its build entry names.
            Assert.Equal("C4R-2019-" + build, asked.Headers["x-ads-ctx-tenant"]);
            Assert.Equal("REVIT", asked.Headers["x-ads-consumer-src"]);

            // Settings the clients can't be made from, in a domain of their own.
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            // Copies the running configuration, swapping every "Fixed" for "Never". With those
            // settings the clients cannot be made, and the printed failure names httpSettings.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"Fixed\"", "\"Never\""));
            // A separate AppDomain reads its own configuration file. Its base is the add-in
            // folder, so the add-in assembly resolves there.
            AppDomain domain = AppDomain.CreateDomain("broken", null, new AppDomainSetup { ApplicationBase = Host.Folder, ConfigurationFile = config });
            try
            {
                // Host is created inside that domain and unwrapped across the boundary.
                // StartPrinted returns what startup printed there.
                string printed = ((Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName)).StartPrinted();
                Assert.Contains("Initialize Success: False", printed);
                Assert.Contains("TaskDialog [SkyscraperClientHost] ", printed);
                Assert.Contains("httpSettings", printed);
                Assert.EndsWith("Failed" + Environment.NewLine, printed);
            }
            finally
            {
                // Unloading the domain releases what the failed startup loaded before the
                // temporary config is deleted.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        [Fact]
        public void Flag_question_gets_the_replacements_answer_else_the_callers_default()
        {
            Started();
            Gateway.SetFlag("on", true, "ns");
            Gateway.SetFlag("off", false, "ns");
            // A flag set in the namespace asked about gives its set value. Asked in a namespace
            // where it is not set, it gives the caller's default, and a flag set to false stays
            // false even with a true default.
            Assert.True(Skyscraper.IsEnabled("on", "ns", "ann", false));
            Assert.False(Skyscraper.IsEnabled("off", "other", "ann", false));
            Assert.True(Skyscraper.IsEnabled("off", "other", "ann", true));
            Assert.False(Skyscraper.IsEnabled("off", "ns", "ann", true));

            // With the gateway gone, a refused connection yields the caller's default.
            Gateway.Dispose();
            // Listens on the gateway's port but never answers, so the next question waits and then
            // falls back to the default.
            var silent = new TcpListener(IPAddress.Loopback, Endpoint.Port);
            try
            {
                Assert.True(Skyscraper.IsEnabled("refused", "ns", "", true)); // nothing listens
                silent.Start();
                Assert.True(Skyscraper.IsEnabled("unanswered", "ns", "", true)); // no answer in 10 s
            }
            finally
            {
                silent.Stop();
                // A new server on the same endpoint for the tests that follow.
                Gateway = NewGateway();
                SpinWait.SpinUntil(() => Gateway.Requests.Count > 0, 5000); // where the unanswered question is retried
            }
        }

        [Fact]
        public void Analytics_event_from_the_host_reaches_the_replacement_with_its_properties()
        {
            Started();
            var posted = Sent(() => Skyscraper.LogAnalyticsRequest(new Dictionary<string, string> { { "event", "opened" }, { "model", "m-1" } }))[0];
            // The analytics event is posted to the gateway's analytics path.
            Assert.Equal("POST /gateway/analytics", posted.Method + " " + posted.Url.AbsolutePath);
            var properties = JsonConvert.DeserializeObject<Dictionary<string, string>>(posted.Body);
            // The body holds exactly the two properties sent and nothing added.
            Assert.Equal(("opened", "m-1", 2), (properties["event"], properties["model"], properties.Count));
        }

        [Fact]
        public void Log_analytics_command_sends_two_timestamped_properties_and_reports_them()
        {
            Host host = Started();
            var command = (IExternalCommand)host.Create(1);
            string message = "", printed = null;
            Result result = Result.Failed;
            // Sent wraps Printed, so one Execute gives both the posted request and its console
            // output.
            var posted = Sent(() => printed = Host.Printed(() => result = command.Execute(new ExternalCommandData(new UIApplication(host.App)), ref message, new ElementSet())))[0];
            Assert.Equal(Result.Succeeded, result);
            Assert.Contains("AnalyticsProperties:", printed);
            Assert.Contains("sampleKey1: sampleValue1_", printed);
            Assert.Contains("TaskDialog [DebugCommandLogAnalytics] LogAnalytics called", printed);
            var properties = JsonConvert.DeserializeObject<Dictionary<string, string>>(posted.Body);
            // "sampleValue1_" is 13 characters long, so Substring(13) strips that prefix and its
            // sampleValue2_ counterpart. What remains is the timestamp both values share.
            Assert.Equal(properties["sampleKey1"].Substring(13), properties["sampleKey2"].Substring(13));
        }

        [Fact]
        public void Flag_windows_OK_hands_the_entries_on_and_Cancel_hands_nothing()
        {
            var viewModel = new TheViewModel();
            int closed = 0;
            viewModel.CloseAction = () => closed++;
            // Cancel closes the window but leaves the model unfilled.
            viewModel.Cancel.Execute(null);
            Assert.Null(viewModel.Model.FeatureName);

            viewModel.UserId = "ann";
            viewModel.DefaultValue = DefaultValueType.Enabled;
            viewModel.OK.Execute(null);
            TheModel model = viewModel.Model;
            // Cancel and OK each closed the window once.
            Assert.Equal(2, closed);
            // OK fills the feature and namespace the view model holds by default, plus the entered
            // user and default value.
            Assert.Equal(("urn:adsk.skyscraper:fs.feature:group.all1", "urn:adsk.skyscraper.stg1", "ann", DefaultValueTypeModel.Enabled),
                         (model.FeatureName, model.NamespaceName, model.UserId, model.DefaultValue));
        }

        [Fact]
        public void Requests_carry_the_hosts_sign_in_for_their_url_and_verb()
        {
            Started();
            // Signs in for this test only. The finally block logs out so later tests send unsigned
            // requests.
            AdWebServicesBase.GetInstance().Login("ann", "ann-1");
            try
            {
                var asked = Sent(() => Skyscraper.IsEnabled("signed", "ns", "", false))[0];
                var posted = Sent(() => Skyscraper.LogAnalyticsRequest(new Dictionary<string, string> { { "event", "signed" } }))[0];
                // The header must equal what ManageSSO signs for the request's full URL: 0 for the
                // flag question, 1 for the analytics post.
                Assert.Equal(ManageSSO.getSignedUrl(asked.Url.ToString(), 0), asked.Headers["Authorization"]);
                Assert.Equal(ManageSSO.getSignedUrl(posted.Url.ToString(), 1), posted.Headers["Authorization"]);
            }
            finally
            {
                AdWebServicesBase.GetInstance().Logout();
            }
            // Once logged out, requests go without an Authorization header.
            Assert.Null(Sent(() => Skyscraper.IsEnabled("unsigned", "ns", "", false))[0].Headers["Authorization"]);
        }

        [Fact]
        public void Shutdown_unregisters_the_client()
        {
            Host host = Started();
            Gateway.SetFlag("after", true, "ns");
            // Shutdown has to succeed before the client's absence is checked.
            Assert.Equal(Result.Succeeded, host.AddIn.OnShutdown(new UIControlledApplication(host.App)));
            int before = Gateway.Requests.Count;
            Assert.False(Skyscraper.IsEnabled("after", "ns", "", false));
            // After shutdown the question gets false, the caller's default, even though the flag
            // is set true, and no request reaches the gateway.
            Assert.Equal(before, Gateway.Requests.Count);
        }
    }
}
