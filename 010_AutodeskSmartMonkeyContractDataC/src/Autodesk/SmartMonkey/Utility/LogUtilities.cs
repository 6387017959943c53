// The chat panel's utility library (Autodesk.SmartMonkey.Utility): only the members its callers use.
using System;
using System.Diagnostics;
using System.IO;

namespace Autodesk.SmartMonkey.Utility
{
    /// <summary>Writes warnings to the day's log file in the log folder (and to the trace listeners).</summary>
    public static class LogUtilities
    {
        private static readonly object s_lock = new object();

        public static void LogWarn(object source, string message, Exception exception = null)
        {
            Type type = source as Type ?? source?.GetType();
            string line = string.Format("{0:u} WARN [{1}] {2}{3}", DateTime.Now, type?.FullName, message,
                                        exception == null ? string.Empty : Environment.NewLine + exception);
            Trace.WriteLine(line);
            try
            {
                lock (s_lock)
                {
                    File.AppendAllText(Path.Combine(FileUtilities.GetLogFolder(), DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                                       line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
