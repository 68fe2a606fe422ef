using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Seagull.PrinterDriver.Types;

/// <summary>
/// Reads an int from a JSON number or a numeric string, and writes it as a number.
/// </summary>
public class StringToIntConverter : JsonConverter<int>
{
    /// <inheritdoc/>
    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A quoted number such as "3" is parsed with invariant culture; text that is not an
        // integer makes int.Parse throw FormatException.
        if (reader.TokenType == JsonTokenType.String)
        {
            return int.Parse(reader.GetString()!, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
        return reader.GetInt32();
    }

    /// <inheritdoc/>
    public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options) => writer.WriteNumberValue(value);
}
