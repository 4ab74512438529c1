using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NamazVaktiApp.Helpers
{
    /// <summary>
    /// Reads a value that may arrive as a JSON number or a string and keeps it as text
    /// (numbers in invariant culture, e.g. 41.0082 becomes "41.0082"). Writes a JSON string.
    /// </summary>
    public class DoubleToStringConverter : JsonConverter<string?>
    {
        public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.Number:
                    return reader.GetDouble().ToString("R", CultureInfo.InvariantCulture);
                default:
                    throw new JsonException($"Expected a number or a string, got {reader.TokenType}.");
            }
        }

        public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
        {
            if (value == null)
                writer.WriteNullValue();
            else
                writer.WriteStringValue(value);
        }
    }
}
