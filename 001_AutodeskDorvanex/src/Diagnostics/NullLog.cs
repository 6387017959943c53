/*
 * Implements ILog as a logger that discards everything: every write method has an empty body and
 * every IsXxxEnabled property returns false. DiagnosticServices.GetLogger, GetAnalyticsLogger and
 * their overloads return the shared Log instance when the container has no matching ILog
 * registration or resolves null. Callers can then log without null checks. The class holds no
 * fields, so one shared instance can serve every caller.
 */
using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///     Log that does not log, useful as a more civilized null object value.
    /// </summary>
    public class NullLog : ILog
    {
        /// <summary>
        /// Shared instance handed out by the DiagnosticServices fallbacks; there is no state for
        /// callers to change.
        /// </summary>
        public static readonly NullLog Log = new NullLog();

        public NullLog() { }

        /// <summary>
        /// The name is ignored, so an instance built this way behaves exactly like Log.
        /// </summary>
        public NullLog(string name) { }

        /// <summary>
        /// The type is ignored as well.
        /// </summary>
        public NullLog(Type type) { }

        /// <summary>
        /// Each write method returns at once, so the message is never formatted or inspected and a
        /// null message, format or exception raises nothing.
        /// </summary>
        public void Debug(object message, Exception exception) { }

        public void Debug(object message) { }

        public void DebugFormat(IFormatProvider provider, string format, params object[] args) { }

        public void DebugFormat(string format, object arg0, object arg1, object arg2) { }

        public void DebugFormat(string format, object arg0, object arg1) { }

        public void DebugFormat(string format, object arg0) { }

        public void DebugFormat(string format, params object[] args) { }

        public void Error(object message, Exception exception) { }

        public void Error(object message) { }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args) { }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2) { }

        public void ErrorFormat(string format, object arg0, object arg1) { }

        public void ErrorFormat(string format, object arg0) { }

        public void ErrorFormat(string format, params object[] args) { }

        public void Fatal(object message, Exception exception) { }

        public void Fatal(object message) { }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args) { }

        public void FatalFormat(string format, object arg0, object arg1, object arg2) { }

        public void FatalFormat(string format, object arg0, object arg1) { }

        public void FatalFormat(string format, object arg0) { }

        public void FatalFormat(string format, params object[] args) { }

        public void Info(object message, Exception exception) { }

        public void Info(object message) { }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args) { }

        public void InfoFormat(string format, object arg0, object arg1, object arg2) { }

        public void InfoFormat(string format, object arg0, object arg1) { }

        public void InfoFormat(string format, object arg0) { }

        public void InfoFormat(string format, params object[] args) { }

        /// <summary>
        /// Returns false, so callers that check a level before building an expensive message skip
        /// that work.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return false; }
        }

        public bool IsErrorEnabled
        {
            get { return false; }
        }

        public bool IsFatalEnabled
        {
            get { return false; }
        }

        public bool IsInfoEnabled
        {
            get { return false; }
        }

        public bool IsWarnEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Warn overloads discard their input like the Debug, Info, Error and Fatal ones.
        /// </summary>
        public void Warn(object message, Exception exception) { }

        public void Warn(object message) { }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args) { }

        public void WarnFormat(string format, object arg0, object arg1, object arg2) { }

        public void WarnFormat(string format, object arg0, object arg1) { }

        public void WarnFormat(string format, object arg0) { }

        public void WarnFormat(string format, params object[] args) { }
    }
}
