using System;
using Newtonsoft.Json;

namespace Raldevan.Shared.Models
{
    /// <summary>
    /// Reads an interface-typed property as the concrete type T and writes it as it is.
    /// </summary>
    public class ConcreteTypeConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            serializer.Deserialize<T>(reader);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            serializer.Serialize(writer, value);
    }
}
