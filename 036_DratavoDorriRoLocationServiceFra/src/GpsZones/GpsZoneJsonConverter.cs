/*
 * Maps a GpsZone to and from a GeoJSON-style Feature object. Read buffers the value into a
 * JsonDocument and checks the Feature and Polygon type strings, ignoring case. It then builds the
 * polygon from geometry.coordinates through GpsPolygonHelper and the base fields from
 * "properties". Write emits the same shape. A missing node or a wrong type string raises
 * FormatException.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

public sealed class GpsZoneJsonConverter : JsonConverter<GpsZone>
{
    public override GpsZone? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A JSON null becomes a null zone before any document is parsed.
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        using JsonDocument jsonDocument = JsonDocument.ParseValue(ref reader);

        // If the type node is absent, ObjectFromNode has already thrown FormatException; this
        // check catches a value that is present but different.
        if (!"Feature".Equals(ObjectFromNode<string>(jsonDocument, options, "type"), StringComparison.OrdinalIgnoreCase))
        {
            throw new FormatException("Invalid node type, \"Feature\" value expected");
        }

        if (!"Polygon".Equals(ObjectFromNode<string>(jsonDocument, options, "geometry", "type"), StringComparison.OrdinalIgnoreCase))
        {
            throw new FormatException("Invalid geometry type, \"Polygon\" value expected");
        }

        // A null coordinates value is not rejected: PolygonFromCoordinates turns it into an empty
        // polygon, while a malformed ring throws FormatException.
        double[][][]? polygons     = ObjectFromNode<double[][][]>(jsonDocument, options, "geometry", "coordinates");
        GpsZoneBasic  basicGpsZone = ObjectFromNode<GpsZoneBasic>(jsonDocument, options, "properties") ?? throw new FormatException("Properties can't be null");

        return new GpsZone(basicGpsZone, GpsPolygonHelper.PolygonFromCoordinates(polygons!));
    }

    public override void Write(Utf8JsonWriter writer, GpsZone? value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);

        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString("type", "Feature");

        writer.WritePropertyName("geometry");
        writer.WriteStartObject();
        writer.WriteString("type", "Polygon");
        writer.WritePropertyName("coordinates");

        JsonSerializer.Serialize(
            writer,
            GpsPolygonHelper.PolygonToGeoJson(value.Points),
            options);

        writer.WriteEndObject();

        writer.WritePropertyName("properties");
        // Serializing as GpsZoneBasic writes only the base fields, so Points is left out and this
        // converter is not re-entered.
        JsonSerializer.Serialize<GpsZoneBasic>(writer, value, options);
        writer.WriteEndObject();
    }

    private static T? ObjectFromNode<T>(JsonDocument jsonDocument, JsonSerializerOptions options, params string[] nodeNames)
    {
        JsonElement current = jsonDocument.RootElement;
        foreach (string name in nodeNames)
        {
            // Each name steps one level deeper, and the first missing name stops the walk.
            if (!current.TryGetProperty(name, out current))
            {
                throw new FormatException($"Property {name} is not found");
            }
        }

#pragma warning disable CA1062
        return current.Deserialize<T>(options);
#pragma warning restore CA1062
    }
}
