using Autodesk.Dorvanex.A360Client.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Dorvanex.A360Client.Utilities
{
    /// <summary>
    /// A reply of the service read as its error, when it holds one, or else as the value the converter reads.
    /// </summary>
    internal class ParseResult<T>
    {
        public T Result { get; private set; }

        public A360Error Error { get; private set; }

        public static ParseResult<T> Parse(string json, JsonConverter converter)
        {
            var root = JToken.Parse(json);
            var error = new ErrorJsonPath().Select(root);
            if (error != null && error.Type == JTokenType.Object)
            {
                return new ParseResult<T> { Error = error.ToObject<A360Error>() };
            }

            using (var reader = root.CreateReader())
            {
                reader.Read();
                return new ParseResult<T> { Result = (T)converter.ReadJson(reader, typeof(T), null, JsonSerializer.CreateDefault()) };
            }
        }
    }
}
