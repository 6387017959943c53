using System;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.A360Client.Utilities
{
    /// <summary>
    /// Reads an enum from its name in any case, or from the last part of a dotted value
    /// ("Autodesk.BIM360.Account.Member" is Member); any other value is Unknown.
    /// </summary>
    public class A360EnumConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsEnum;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = Convert.ToString(reader.Value) ?? string.Empty;
            var names = Enum.GetNames(objectType);
            var name = names.FirstOrDefault(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(x => string.Equals(x, text.Substring(text.LastIndexOf('.') + 1), StringComparison.OrdinalIgnoreCase))
                ?? "Unknown";
            return Enum.Parse(objectType, name);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
