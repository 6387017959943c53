using System;
using System.Linq;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Extensions methods to make Http header manipulation simpler
    /// </summary>
    public static class HttpHeadersExtensions
    {
        /// <summary>
        /// Returns a string value if the named header is found, otherwise null and returns true else false
        /// </summary>
        public static bool TryGetValue(this HttpHeaders headers, string name, out string value)
        {
            value = null;
            System.Collections.Generic.IEnumerable<string> values;
            bool found = headers.TryGetValues(name, out values);
            if (found)
            {
                // When a header repeats, only its first value is returned.
                value = values.FirstOrDefault();
            }
            return found;
        }

        /// <summary>
        /// Returns a typed generic value if the named header is found, otherwise type default the return true else return false
        /// </summary>
        public static bool TryGetValue<T>(this HttpHeaders headers, string name, out T value)
        {
            value = default(T);
            string str;

            bool found = TryGetValue(headers, name, out str);
            // A header that is found but has no value returns true with the default of T.
            if (found && str != null)
            {
                // Uses the current culture and throws when the text does not fit T; for example,
                // "abc" as int throws.
                value = (T)Convert.ChangeType(str, typeof(T));
            }
            return found;
        }
    }
}
