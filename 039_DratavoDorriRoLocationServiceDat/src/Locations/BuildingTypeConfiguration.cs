/*
 * Stores a building's Position as geography, either as a native column type or as well-known text
 * when the constructor flag asks for conversion.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

internal class BuildingTypeConfiguration(bool typeConversionRequired)
{
    public bool TypeConversionRequired { get; } = typeConversionRequired;

    public void Configure(EntityTypeBuilder<Building> builder)
    {
        // The first argument picks geography over geometry, but it only sets the column type and
        // is unused when conversion is on.
        builder.Property(entity => entity.Position).AddGeometryConversion(true, TypeConversionRequired);
    }
}
