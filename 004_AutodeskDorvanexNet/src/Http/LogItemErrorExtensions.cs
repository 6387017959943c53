/*
 * Turns a Web API exception logger context into a text like {name:{key=value,...}} and sets it as
 * the log item's error context.
 */
using Autodesk.Dorvanex.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Http.ExceptionHandling;

namespace Autodesk.Dorvanex.Net.Http
{
    public static class LogItemErrorExtensions
    {
        public static void SetErrorContext(this LogItem item, ExceptionLoggerContext context)
        {
            // A null context leaves the item unchanged.
            if (context == null)
            {
                return;
            }

            // An underscore fills each part the context lacks, so no catch block and no arguments
            // give {_:_}.
            string controllerArguments = "_";
            string controllerName = "_";

            if (context.ExceptionContext.CatchBlock != null)
            {
                controllerName = context.ExceptionContext.CatchBlock.Name;
            }

            if (context.ExceptionContext.ActionContext != null)
            {
                // ToParametersString gives null for a null or empty argument map, and the ?? puts
                // the underscore back.
                controllerArguments = ToParametersString(context.ExceptionContext.ActionContext.ActionArguments) ?? "_";
            }

            string errorContext = "{" + string.Format("{0}:{1}", controllerName, controllerArguments) + "}";
            item.SetErrorContext(errorContext);
        }

        private static string ToParametersString(Dictionary<string, object> value)
        {
            if (value == null || value.Count == 0)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("{");

            // Pairs follow the dictionary's enumeration order; arguments id=5 and name=x give
            // {id=5,name=x}.
            var list = value.Select(kvp => string.Format("{0}={1}", kvp.Key, kvp.Value)).ToList();
            builder.Append(string.Join(",", list));

            builder.Append("}");
            return builder.ToString();
        }
    }
}
