/*
 * Captures logger output as plain strings in a thread-safe queue so tests can assert on exact
 * messages. Members not redeclared here fall back to the NullLog base.
 */
using System;
using System.Collections.Concurrent;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core.Tests
{
    /// <summary>
    ///     The host's logger in the tests: keeps every message it is given.
    /// </summary>
    public class RecordingLog : NullLog, ILog
    {
        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Listing ILog again makes calls through the interface reach these hiding methods;
        /// exceptions are dropped and only the message text is kept.
        /// </summary>
        public new void Debug(object message) => Messages.Enqueue($"{message}");
        public new void Info(object message) => Messages.Enqueue($"{message}");
        public new void Warn(object message) => Messages.Enqueue($"{message}");
        public new void Warn(object message, Exception exception) => Messages.Enqueue($"{message}");
        public new void Error(object message) => Messages.Enqueue($"{message}");
        public new void Error(object message, Exception exception) => Messages.Enqueue($"{message}");
    }
}
