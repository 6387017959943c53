/*
 * Implements IMetricsLog for tests by recording only the names of counts and timers. Their values
 * are dropped and the other metric kinds do nothing, so assertions can check which names were
 * reported.
 */
using System.Collections.Generic;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Tests
{
    /// <summary>
    ///     A metrics logger that keeps the names it was given, as "count NAME" and "timer NAME".
    /// </summary>
    public class RecordingMetricsLog : IMetricsLog
    {
        /// <summary>
        /// Writes are locked because clients may report from other threads; tests read the list
        /// after their calls finish.
        /// </summary>
        public readonly List<string> Lines = new List<string>();

        public string Namespace { get; set; }

        /// <summary>
        /// Only the name is recorded; the count is dropped.
        /// </summary>
        public void Count(string name, int count = 1) { lock (Lines) Lines.Add("count " + name); }
        public void Gauge(string name, int value) { }
        public void Timer(string name, int milliseconds) { lock (Lines) Lines.Add("timer " + name); }
        public void Timer(string name, long milliseconds) { lock (Lines) Lines.Add("timer " + name); }
        public void Set(string name, int value) { }
        public void Calendargram(string name, string value, string period) { }
        public void Calendargram(string name, int value, string period) { }
        public void Raw(string name, int value, long? epoch = null) { }
    }
}
