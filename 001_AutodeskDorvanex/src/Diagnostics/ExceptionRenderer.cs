using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///     Renders exceptions as text for log items.
    /// </summary>
    public static class ExceptionRenderer
    {
        /// <summary>
        ///     The exception's type, message and stack trace, e.g. "System.InvalidOperationException: bad state\n   at ...".
        /// </summary>
        public static string DescribeException(Exception ex)
        {
            Guard.IsNull(ex, "ex");
            var text = string.Format("{0}: {1}", ex.GetType().FullName, ex.Message);
            return string.IsNullOrEmpty(ex.StackTrace) ? text : text + Environment.NewLine + ex.StackTrace;
        }
    }
}
