using System;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Logging
{
    /// <summary>
    ///     The older logging façade: loggers by type, written through <see cref="DiagnosticServices"/>.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new DiagnosticLog(DiagnosticServices.GetLogger(type));
        }

        private class DiagnosticLog : ILog
        {
            private readonly Diagnostics.ILog _log;

            public DiagnosticLog(Diagnostics.ILog log)
            {
                _log = log;
            }

            public void Error(object message, Exception exception)
            {
                _log.Error(message, exception);
            }
        }
    }

    /// <summary>
    ///     A logger of the older façade.
    /// </summary>
    public interface ILog
    {
        void Error(object message, Exception exception);
    }
}
