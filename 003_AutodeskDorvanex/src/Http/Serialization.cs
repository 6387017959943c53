using System.Net.Http.Formatting;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Http
{
    /// <summary>
    ///     The JSON settings every client of the framework writes and reads with.
    /// </summary>
    public static class Serialization
    {
        public static void SetDefaultJsonSerializerSettings(JsonMediaTypeFormatter formatter)
        {
            Guard.IsNull(formatter, "formatter");
            formatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            formatter.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
        }
    }
}
