/*
 * Extension that sets how a Geometry-typed property is stored. When conversion is required, values
 * round-trip through well-known text and are cast back to the property type on read; otherwise the
 * column type is geography or geometry, chosen by isGeography.
 */
using System.Linq.Expressions;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

internal static class GeometryConfigurationHelper
{
    public static void AddGeometryConversion<T>(this PropertyBuilder<T> builder, bool isGeography, bool typeConversionRequired)
        where T : Geometry
    {
        if (typeConversionRequired)
        {
            builder.HasConversion<string>(geometry=> new WKTWriter().Write(geometry), text => (T)new WKTReader().Read(text));
        }
        else
        {
            builder.HasColumnType(isGeography ? "geography" : "geometry");
        }
    }
}
