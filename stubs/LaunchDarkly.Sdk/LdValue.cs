// Stand-in for LaunchDarkly's LdValue (the SDK is not served by the package registry): an
// immutable JSON value, kept as a Newtonsoft token, with the members FeatureManager, its tests and
// LdClient use.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LaunchDarkly.Sdk
{
    public enum LdValueType
    {
        Null,
        Bool,
        Number,
        String,
        Array,
        Object
    }

    [JsonConverter(typeof(Converter))]
    public readonly struct LdValue
    {
        private readonly JToken? _token;

        private LdValue(JToken? token)
        {
            _token = token == null || token.Type == JTokenType.Null ? null : token;
        }

        public static LdValue Null => default;

        public static LdValue Of(bool value) => new(new JValue(value));
        public static LdValue Of(int value) => new(new JValue(value));
        public static LdValue Of(long value) => new(new JValue(value));
        public static LdValue Of(float value) => new(new JValue(value));
        public static LdValue Of(double value) => new(new JValue(value));
        public static LdValue Of(string? value) => new(value == null ? null : new JValue(value));

        public static LdValue Parse(string json) => new(JToken.Parse(json));

        public static ObjectBuilder BuildObject() => new(new JObject());

        public LdValueType Type => _token?.Type switch
        {
            null => LdValueType.Null,
            JTokenType.Boolean => LdValueType.Bool,
            JTokenType.Integer or JTokenType.Float => LdValueType.Number,
            JTokenType.Array => LdValueType.Array,
            JTokenType.Object => LdValueType.Object,
            _ => LdValueType.String
        };

        public bool IsNull => _token == null;

        // Each reader answers its type's zero value when the value is of another type.
        public bool AsBool => Type == LdValueType.Bool && _token!.Value<bool>();
        public string? AsString => Type == LdValueType.String ? _token!.Value<string>() : null;
        public double AsDouble => Type == LdValueType.Number ? _token!.Value<double>() : 0;
        public float AsFloat => (float)AsDouble;
        public long AsLong => (long)AsDouble;

        public string ToJsonString() => _token?.ToString(Formatting.None) ?? "null";

        public override string ToString() => ToJsonString();

        /// <summary>
        /// Written and read as the JSON value it holds, as when a user's flags are saved.
        /// </summary>
        internal sealed class Converter : JsonConverter<LdValue>
        {
            public override void WriteJson(JsonWriter writer, LdValue value, JsonSerializer serializer) =>
                writer.WriteRawValue(value.ToJsonString());

            public override LdValue ReadJson(JsonReader reader, Type objectType, LdValue existingValue, bool hasExistingValue, JsonSerializer serializer) =>
                new(JToken.ReadFrom(reader));
        }

        public sealed class ObjectBuilder
        {
            private readonly JObject _object;

            internal ObjectBuilder(JObject value) => _object = value;

            public ObjectBuilder Add(string key, bool value) => Set(key, new JValue(value));
            public ObjectBuilder Add(string key, int value) => Set(key, new JValue(value));
            public ObjectBuilder Add(string key, long value) => Set(key, new JValue(value));
            public ObjectBuilder Add(string key, double value) => Set(key, new JValue(value));
            public ObjectBuilder Add(string key, string value) => Set(key, new JValue(value));

            public LdValue Build() => new((JObject)_object.DeepClone());

            private ObjectBuilder Set(string key, JToken value)
            {
                _object[key] = value;
                return this;
            }
        }
    }
}

namespace LaunchDarkly.Sdk.Internal
{
    public static class UriExtensions
    {
        /// <summary>
        /// The URI with the path appended after its own path, with one slash between them.
        /// </summary>
        public static Uri AddPath(this Uri baseUri, string path) =>
            new(baseUri.AbsoluteUri.TrimEnd('/') + "/" + path.TrimStart('/'));
    }
}
