/*
 * Hosts the C4R feature-flag and analytics clients inside Revit and registers them with
 * Skyscraper. On startup the external application creates a SkyscraperClientHost, initializes it,
 * and registers it only if that succeeded; on shutdown it unregisters. Initialization builds a
 * tenant string from the UPI version data, puts an SSOSigner and null credentials in the shared
 * container, and then obtains both clients. Feature queries and analytics logging fall back to the
 * caller's default, or to doing nothing, while the host is not initialized. Failures are written
 * to the journal rather than thrown.
 */
using System;
using System.Collections.Generic;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Net;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.C4R;
using Autodesk.C4R.Client;
using Autodesk.C4R.Client.Analytics;
using Autodesk.C4R.Client.Analytics.Model;
using Unity;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;

namespace SkyscraperClientHost
{
    /// <summary>
    /// Rather than the low-level linking via SsoExtension, we'll go thru this proxy.
    /// </summary>
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class SkyscraperClientHostApplication : IExternalApplication
    {
        AppDomain m_currentDomain;
        /// <summary>
        /// Passed as showDialog when logging startup and shutdown errors; false keeps those errors
        /// out of dialogs.
        /// </summary>
        bool m_isDebug = false;
        private SkyscraperClientHost m_skyscraperProxy = null;

        public SkyscraperClientHostApplication()
        {
            m_currentDomain = AppDomain.CurrentDomain;
            // The handler is hooked in the constructor, so it is in place before OnStartup runs.
            m_currentDomain.AssemblyResolve += new ResolveEventHandler(m_currentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Called when the runtime cannot locate an assembly; only requests for Autodesk.Bcg are
        /// answered, and returning null leaves every other request unresolved by this handler.
        /// </summary>
        System.Reflection.Assembly m_currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args == null || string.IsNullOrEmpty(args.Name))
                return null;

            // Matches both the bare name and a full display name such as "Autodesk.Bcg,
            // Version=...", ignoring case.
            if (string.Equals(args.Name, "Autodesk.Bcg", StringComparison.InvariantCultureIgnoreCase) ||
                args.Name.StartsWith("Autodesk.Bcg,", StringComparison.InvariantCultureIgnoreCase))
                return LoadBcgNet();

            return null;
        }

        System.Reflection.Assembly LoadBcgNet()
        {
            // Looks for Autodesk.Bcg.dll in the folder of this add-in's own assembly.
            var asmPath = System.IO.Path.GetDirectoryName(typeof(SkyscraperClientHostApplication).Assembly.Location) + "\\Autodesk.Bcg.dll";

            try
            {
                var asm = System.Reflection.Assembly.LoadFrom(asmPath);

                SimpleLog.Message("Loading bcg.dll", asm.FullName, false);

                return asm;
            }
            catch (Exception ex)
            {
                // A load failure is logged without a dialog and null is returned, so the
                // resolution failure reaches whoever requested the assembly.
                SimpleLog.Message("Error loading bcg.dll", ExceptionMessageUtility.FullMessage(ex), false);

                return null;
            }
        }

        public Autodesk.Revit.UI.Result OnStartup(UIControlledApplication a)
        {
            // Set first so that every later message, including initialization errors, is written
            // to the journal.
            SimpleLog.sm_Application = a.ControlledApplication;

            this.m_skyscraperProxy = new SkyscraperClientHost();

            try
            {
                var initializeSuccess = m_skyscraperProxy.Initialize();

                SimpleLog.Message("SkyscraperClientHost", "Initialize Success: " + initializeSuccess.ToString(), false);

                // A failed Initialize has already logged why; the client is never registered in
                // that case.
                if (!initializeSuccess)
                {
                    return Autodesk.Revit.UI.Result.Failed;
                }

                Skyscraper.RegisterClient(m_skyscraperProxy);

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                SimpleLog.Message("SkyscraperClientHostApplication OnStartup error", ExceptionMessageUtility.FullMessage(ex), m_isDebug);
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

        public Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication a)
        {
            try
            {
                // Also runs when startup failed and nothing was registered; any exception is
                // logged and reported as Failed.
                Skyscraper.UnregisterClient();

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                SimpleLog.Message("SkyscraperClientHostApplication OnShutdown error", ExceptionMessageUtility.FullMessage(ex), m_isDebug);
                return Autodesk.Revit.UI.Result.Failed;
            }
        }
    }

    /// <summary>
    /// Implements ISkyscraperClient over the C4R SDK clients; IsEnabled and LogAnalyticsRequest
    /// check m_initialized and return the default or nothing while it is false.
    /// </summary>
    internal class SkyscraperClientHost : ISkyscraperClient
    {
        /// <summary>
        /// Set only after both clients are obtained, so a failure anywhere in Initialize leaves it
        /// false.
        /// </summary>
        bool m_initialized = false;
        Autodesk.C4R.Client.FeatureFlags.IFeatureFlagsClient m_featureFlagsClient;
        IAnalyticsClient m_analyticsClient;
        bool m_isDebug = false;

        public SkyscraperClientHost()
        {
        }

        public bool Initialize()
        {
            // A second call returns false without registering anything again, so false here does
            // not by itself mean the clients are unusable.
            if (m_initialized)
            {
                return false;
            }

            try
            {
                var upi = Util.UPIUtility.GetUPIConfig();

                // Each non-blank UPI field is appended with a leading dash: Release "R1", empty
                // Master and Build "1.2.3" give the tenant "C4R-R1-1.2.3", and with all three
                // blank the tenant is just "C4R".
                var c4rVersion = "";

                if (upi.Release.Trim().Length > 0)
                {
                    c4rVersion += "-" + upi.Release.Trim();
                }

                if (upi.Master.Trim().Length > 0)
                {
                    c4rVersion += "-" + upi.Master.Trim();
                }

                if (upi.Build.Trim().Length > 0)
                {
                    c4rVersion += "-" + upi.Build.Trim();
                }

                var values = new Dictionary<string, object>
                                                {
                                                    { "consumer_src", "REVIT" },
                                                    { "context_tenant", "C4R" + c4rVersion}
                                                };

                if (m_isDebug)
                {
                    var gatewayEndpoint = Autodesk.Dorvanex.Configuration.Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway");
                    SimpleLog.Message("GatewayEndpoint", gatewayEndpoint.Host + "/" + gatewayEndpoint.Path, false);
                }
                var credentials = new NullCredentials();
                var ssoSigner = new SSOSigner();
                // The signer and credentials go into the container before RegisterApplication and
                // the client lookups below; one SSOSigner and one NullCredentials instance serve
                // both feature flags and analytics.
                var container = ApplicationServices.Instance.Container;

                container.RegisterInstance<IWebServiceRequestSigner>("FeatureFlagsSigner ", ssoSigner);
                container.RegisterInstance<IWebServiceCredentials>("FeatureFlagsCredentials ", credentials);


                container.RegisterInstance<IWebServiceRequestSigner>("AnalyticsSigner", ssoSigner);
                container.RegisterInstance<IWebServiceCredentials>("AnalyticsCredentials", credentials);

                ApplicationServices.Instance.RegisterApplication<C4RClientApplication>(values);
                m_featureFlagsClient = ApplicationServices.Instance.GetFeatureFlagsClient();
                m_analyticsClient = ApplicationServices.Instance.GetAnalyticsClient();

                m_initialized = true;

                return true;
            }
            catch (Exception ex)
            {
                // Unlike the other messages in this class, this one always shows a dialog.
                SimpleLog.Message("SkyscraperClientHost", ExceptionMessageUtility.FullMessage(ex), true);
                return false;
            }
        }

        public bool IsEnabled(string featureName, string namespaceName, string userId, bool defaultValue)
        {
            // Arguments are logged before the initialization check, so they reach the journal even
            // when the default is returned.
            var message = featureName + " " + namespaceName + " " + userId + " " + defaultValue.ToString();
            SimpleLog.Message("SkyscraperClientHost.IsEnabled", "Input arguments: " + message, m_isDebug);

            var request = new Autodesk.C4R.Client.FeatureFlags.Model.FeatureFlagsEnabledRequest(featureName, namespaceName, new bool?(defaultValue));

            if (!m_initialized)
            {
                SimpleLog.Message("SkyscraperClientHost.IsEnabled", "C4R not initialized, returning default value.", m_isDebug);
                return defaultValue;
            }

            Task < Autodesk.C4R.Client.FeatureFlags.Model.FeatureFlagsEnabledResponse> result = null;
            try
            {
                result = m_featureFlagsClient.IsEnabledAsync(request);
                // Waits at most 10 seconds; on timeout the task is not cancelled, only abandoned,
                // and the caller gets defaultValue.
                if (result.Wait(10000) == false)
                {
                    SimpleLog.Message("SkyscraperClientHost.IsEnabled", "Timeout error, returning default value: " + defaultValue.ToString(), m_isDebug);
                    return defaultValue;
                }
            }
            catch (Exception ex)
            {
                // A faulted task makes Wait throw an AggregateException, so service errors end
                // here with the default, as do synchronous failures of IsEnabledAsync.
                var exceptionMessage = "Exception: " + ExceptionMessageUtility.FullMessage(ex);
                SimpleLog.Message("SkyscraperClientHost.IsEnabled", exceptionMessage, m_isDebug);
                return defaultValue;
            }

            // Reached only after the task completed in time without fault, so Result does not
            // block.
            return result.Result.IsEnabled;
        }

        public void LogAnalyticsRequest(IDictionary<string, string> analyticsProperties)
        {
            // m_isDebug is forced to false for the rest of the method so that none of the messages
            // below open a dialog; the saved value is restored at the end.
            var isDebug = m_isDebug;
            m_isDebug = false;

            if (analyticsProperties != null)
            {
                // Each property becomes a "key: value" line in the journal entry.
                var properties = new System.Text.StringBuilder();
                foreach (var k in analyticsProperties.Keys)
                {
                    properties.AppendLine(k + ": " + analyticsProperties[k]);
                }

                var message = "AnalyticsProperties:" + Environment.NewLine + properties.ToString();
                SimpleLog.Message("SkyscraperClientHost.LogAnalyticsRequest", message, m_isDebug);
            }

            if (!m_initialized)
            {
                SimpleLog.Message("SkyscraperClientHost.LogAnalyticsRequest", "C4R client not initialized, returning...", m_isDebug);
                return;
            }

            // The SDK request takes object values, so the string dictionary is copied into a new
            // one.
            var analyticsDictionary = new Dictionary<string, object>();
            foreach (var k in analyticsProperties.Keys)
            {
                analyticsDictionary.Add(k, analyticsProperties[k]);
            }

            var request = new global::Autodesk.C4R.Client.Analytics.Model.LogAnalyticsRequest(analyticsDictionary);

            // The call is not awaited; the options exclude success and cancellation, so the
            // continuation runs only when the task faults, and it logs the AggregateException's
            // message.
            m_analyticsClient.LogAnalytics(request).ContinueWith(
                        (t) => {
                            var m = "";
                            if (t.Exception != null)
                            {
                                m = "Exception: " + t.Exception.Message;
                            }
                            SimpleLog.Message("SkyscraperClientHost.LogAnalytics", m, m_isDebug);
                        },
                        TaskContinuationOptions.NotOnRanToCompletion |
                        TaskContinuationOptions.NotOnCanceled |
                        TaskContinuationOptions.ExecuteSynchronously);

            m_isDebug = isDebug;
        }
    }
}
