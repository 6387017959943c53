using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Dorvanex.A360Client.Utilities
{
    /// <summary>
    /// Reads the value at <typeparamref name="J"/>'s path: null when the path is missing, a single object
    /// read as a one-item list when a list is wanted, and null (no exception) when an array stands where
    /// one object is wanted. Writes the value nested under the same path.
    /// </summary>
    public class A360JsonPathConverter<J> : JsonConverter where J : JsonPathBase, new()
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = new J().Select(JToken.Load(reader));
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            var isList = typeof(IList).IsAssignableFrom(objectType);
            if (isList && token.Type != JTokenType.Array)
            {
                token = new JArray(token);
            }
            else if (!isList && token.Type == JTokenType.Array)
            {
                return null;
            }
            return token.ToObject(objectType, serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            new J().Wrap(JToken.FromObject(value, serializer)).WriteTo(writer);
        }
    }
}
