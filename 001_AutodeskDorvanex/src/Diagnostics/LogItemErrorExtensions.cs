using System;
using System.Runtime.CompilerServices;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///   Extensions to log item for working with the error facet.
    /// </summary>
    public static class LogItemErrorExtensions
    {
        /// <summary>
        ///   Adds an included facet, sets the error description and the calling properties.
        /// </summary>
        public static void Error(this LogItem item, string description, [CallerMemberName] string callingMethod = null,
            [CallerFilePath] string callingFilePath = null, [CallerLineNumber] int callingLineNumber = 0)
        {
            // Adds the error facet to facets_included first, so that list names the facet
            // alongside its fields.
            item.AddIncludedFacet(ErrorFacet.FacetName);
            item.SetErrorDescription(description);
            // The caller attributes are filled by the compiler at the call site, so the traceback
            // points at the code that called Error.
            item.Properties[ErrorFacet.Traceback] = FormatString(callingMethod, callingFilePath, callingLineNumber);
        }

        /// <summary>
        ///   Invokes the error extension after computing the form of the given exception.
        /// </summary>
        public static void Error(this LogItem item, Exception ex, [CallerMemberName] string callingMethod = null,
            [CallerFilePath] string callingFilePath = null, [CallerLineNumber] int callingLineNumber = 0)
        {
            // Reports the innermost exception; an outer wrapper's message is dropped. A null
            // exception throws NullReferenceException here.
            item.Error(ExceptionRenderer.DescribeException(ex.GetBaseException()), callingMethod, callingFilePath,
                callingLineNumber);
        }

        /// <see cref="ErrorFacet.Context"/>
        public static void SetErrorContext(this LogItem item, string value)
        {
            item.Properties[ErrorFacet.Context] = value;
        }

        /// <see cref="ErrorFacet.Code"/>
        public static void SetErrorCode(this LogItem item, string value)
        {
            item.Properties[ErrorFacet.Code] = value;
        }

        /// <see cref="ErrorFacet.Description"/>
        public static void SetErrorDescription(this LogItem item, string value)
        {
            item.Properties[ErrorFacet.Description] = value;
        }

        /// <see cref="ErrorFacet.Traceback"/>
        public static void SetErrorTraceback(this LogItem item, [CallerMemberName] string callingMethod = null,
            [CallerFilePath] string callingFilePath = null, [CallerLineNumber] int callingLineNumber = 0)
        {
            item.Properties[ErrorFacet.Traceback] = FormatString(callingMethod, callingFilePath, callingLineNumber);
        }

        // internals

        private static string FormatString(string callingMethod, string callingFilePath, int callingLineNumber)
        {
            // Order is method, line, then file, e.g. "Save,42,C:\src\Store.cs". This differs from
            // the parameter order.
            return string.Format("{0},{1},{2}", callingMethod, callingLineNumber, callingFilePath);
        }
    }
}
