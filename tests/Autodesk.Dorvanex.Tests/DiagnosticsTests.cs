/*
 * Checks the diagnostic services. Loggers resolve from the application container by name and fall
 * back to shared null loggers. LogItem merges its own properties over the global ones and tracks
 * facets, and a timer records a duration when disposed. Analytics items are per thread, while
 * diagnostic items are new each time. Registrations and GlobalProperties are process-wide, so
 * values set here are visible to other tests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Autodesk.Dorvanex.Diagnostics;
using Unity;
using Xunit;

namespace Autodesk.Dorvanex.Tests
{
    public class DiagnosticsTests
    {
        [Fact]
        public void LoggersComeFromTheContainerElseTheNullOnes()
        {
            // With nothing registered, the shared null instances are returned rather than new
            // ones.
            Assert.Same(NullLog.Log, DiagnosticServices.GetAnalyticsLogger());
            Assert.Same(NullMetricsLog.Log, DiagnosticServices.GetMetricsLogger("nothing-registered"));

            var metrics = new RecordingMetricsLog();
            ApplicationServices.Instance.Container.RegisterInstance<IMetricsLog>("diagnostics-test", metrics);
            var log = new NullLog();
            // Registered under the name GetLogger is expected to look up; child contexts find it
            // through the parent container.
            ApplicationServices.Instance.Container.RegisterInstance<ILog>("DorvanexDiagnostics", log);

            Assert.Same(metrics, DiagnosticServices.GetMetricsLogger("diagnostics-test"));
            Assert.Same(log, DiagnosticServices.GetLogger());
            Assert.Same(log, ApplicationServices.Context.CreateChildContext().GetLogger());
            // A blank name is rejected, not treated as unregistered.
            Assert.Throws<ArgumentException>(() => DiagnosticServices.GetMetricsLogger(" "));
        }

        [Fact]
        public void LogItemCombinesItsPropertiesWithTheGlobalOnes()
        {
            LogItem.GlobalProperties["global_only"] = "g";
            // The item's own Version, 1.0.0, is expected to win over this global value.
            LogItem.GlobalProperties[BaseFacet.Version] = "9.9.9";
            var item = new LogItem();
            item.SetContextTenant("tenant");
            item.AddIncludedFacet("http");
            // The duplicate facet is expected to be ignored, and Error adds the error facet, which
            // gives "http,error".
            item.AddIncludedFacet("http");
            item.Error(new InvalidOperationException("outer", new TimeoutException("inner")));

            var all = item.CompleteProperties;
            Assert.Equal("g", all["global_only"]);
            Assert.Equal("1.0.0", all[BaseFacet.Version]);
            Assert.Equal("primary", all[BaseFacet.ApiLevel]);
            Assert.Equal("tenant", all[BaseFacet.ContextTenant]);
            Assert.Equal("http,error", all[BaseFacet.FacetsIncluded]);
            // The description is taken from the innermost exception, the TimeoutException, not the
            // outer one.
            Assert.StartsWith("System.TimeoutException: inner", (string)all[ErrorFacet.Description]);
            Assert.True(item.ContainsFields(ErrorFacet.RequiredFields));
            Assert.Throws<ArgumentException>(() => item.SetContextUser(""));

            // Reset clears the item's own properties, such as the tenant.
            item.Reset();
            Assert.False(item.Properties.ContainsKey(BaseFacet.ContextTenant));
        }

        [Fact]
        public void TimerRecordsTheDurationOnce()
        {
            var item = new LogItem();
            var metrics = new RecordingMetricsLog();
            using (DiagnosticServices.StartTimer(item, metrics, "call"))
            {
                Thread.Sleep(20);
            }

            // The item slept 20 ms but is checked against 15 to allow for timer granularity.
            Assert.True((long)item.Properties[BaseFacet.Duration] >= 15);
            // Exactly one timer line is expected, so disposing records only once.
            Assert.Equal(new[] { "timer call" }, metrics.Lines);
        }

        [Fact]
        public void ItemsArePerThreadOrNew()
        {
            Assert.Same(DiagnosticServices.GetAnalyticsItem(), DiagnosticServices.GetAnalyticsItem());
            Assert.NotSame(DiagnosticServices.GetNewDiagnosticItem(), DiagnosticServices.GetNewDiagnosticItem());
        }
    }
}
