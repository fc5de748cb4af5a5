/*
 * Builds the shared System.Text.Json options and serializes or deserializes with them.
 * Deserializing matches property names case-insensitively and sends every value declared as object
 * through PrimitiveObjectConverter. That converter yields bool, string, int, long or double for
 * scalars and a cloned JsonElement for objects and arrays. Writing goes by each value's runtime
 * type.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ProdLib_Common
{
    /// <summary>
    /// System.Text.Json with the options the programs share. A JSON value read into an object
    /// comes back as a .NET primitive (string, bool, int, long or double), not as a JsonElement.
    /// </summary>
    public static class JsonHelpers
    {
        public static JsonSerializerOptions CreateSerializeOptions()
        {
            return new JsonSerializerOptions();
        }

        public static JsonSerializerOptions CreateDeserializeOptions()
        {
            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            options.Converters.Add(new PrimitiveObjectConverter());
            return options;
        }

        public static string Serialize<T>(T value)
        {
            return JsonSerializer.Serialize(value, CreateSerializeOptions());
        }

        /// <summary>
        /// Null or empty text gives the default (null for a class).
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            // Empty text would make JsonSerializer throw, so it is answered with the default
            // before any parsing.
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonSerializer.Deserialize<T>(json, CreateDeserializeOptions());
        }

        private class PrimitiveObjectConverter : JsonConverter<object>
        {
            public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.True:
                        return true;
                    case JsonTokenType.False:
                        return false;
                    case JsonTokenType.String:
                        return reader.GetString();
                    case JsonTokenType.Number:
                        // The number gets the narrowest type that holds it: 42 gives int,
                        // 5000000000 gives long, and 2.5 gives double.
                        if (reader.TryGetInt32(out int i)) return i;
                        if (reader.TryGetInt64(out long l)) return l;
                        return reader.GetDouble();
                    default:
                        using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                        {
                            // Clone detaches the element from the document, which is disposed when
                            // the using block ends.
                            return document.RootElement.Clone();
                        }
                }
            }

            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            {
                // Serializing with the runtime type instead of object keeps this converter from
                // being chosen again for the same value.
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
            }
        }
    }
}
