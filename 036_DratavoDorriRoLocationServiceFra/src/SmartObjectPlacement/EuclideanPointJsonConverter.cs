/*
 * Converts NetTopologySuite points to and from a JSON object with X, Y and Z members. JSON null
 * maps to Point.Empty and back, and every point that is read gets SRID 0 for the Euclidean system.
 */
using NetTopologySuite.Geometries;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

/// <summary>
/// Handle the serialization of the Euclidean Point.
/// </summary>
public sealed class EuclideanPointJsonConverter : JsonConverter<Point>
{
    /// <summary>
    /// This is a private shape for the serializer to read and write, so its member names follow the
    /// naming policy in the options.
    /// </summary>
    private record struct Point3D(double X, double Y, double Z);

    /// <inheritdoc />
    public override Point Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return Point.Empty;
        }

        using var document = JsonDocument.ParseValue(ref reader);
        var euclideanPoint = JsonSerializer.Deserialize<Point3D>(document.RootElement, options);
        // EPSG code to denote the Cartesian coordinate system
        return new Point(euclideanPoint.X, euclideanPoint.Y, euclideanPoint.Z) { SRID = 0 };
    }

    /// <inheritdoc />
    public override void Write(Utf8JsonWriter writer, Point value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(writer);

        if (value.IsEmpty)
        {
            writer.WriteNullValue();
            return;
        }

        // Empty points were written as null above, so they come back through Read as Point.Empty.
        JsonSerializer.Serialize(writer, new Point3D(value.X, value.Y, value.Z), options);
    }
}
