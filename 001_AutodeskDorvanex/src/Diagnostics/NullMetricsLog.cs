/*
 * Implements IMetricsLog and IDisposable with empty bodies, so every count, gauge, timer, set,
 * calendargram and raw value is dropped. DiagnosticServices.GetMetricsLogger returns the shared
 * Log instance when no metrics logger is registered under the requested name.
 */
using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///     Metric logger that logs nothing.
    /// </summary>
    public class NullMetricsLog : IMetricsLog, IDisposable
    {
        public static readonly NullMetricsLog Log = new NullMetricsLog();

        public string Namespace
        {
            // Always reports the class name; the setter discards assignments.
            get { return GetType().Name; }
            set { }
        }

        public void Count(string name, int count = 1) { }

        public void Gauge(string name, int value) { }

        public void Timer(string name, int milliseconds) { }

        public void Timer(string name, long milliseconds) { }

        public void Set(string name, int value) { }

        public void Calendargram(string name, string value, string period) { }

        public void Calendargram(string name, int value, string period) { }

        public void Raw(string name, int value, long? epoch = null) { }

        public void Dispose() { }
    }
}
