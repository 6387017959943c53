/*
 * Flattens an exception and its chain of InnerException values into text, one message per line,
 * outermost first, for logging.
 */
using System;
using System.Text;

namespace SkyscraperClientHost
{
    class ExceptionMessageUtility
    {
        public static string FullMessage(Exception ex)
        {
            var sb = new System.Text.StringBuilder();
            sb = fullMessage(sb, ex);
            return sb.ToString();
        }

        private static System.Text.StringBuilder fullMessage(StringBuilder sb, Exception ex)
        {
            // Recursion stops at a null InnerException; an outer "A" wrapping "B" gives "A" and
            // "B" on separate lines, and a null exception gives an empty string.
            if (ex == null)
                return sb;

            sb.AppendLine(ex.Message);

            return fullMessage(sb, ex.InnerException);
        }
    }
}
