/*
 * Configures how Entity Framework Core maps the location entity. It always loads the building with
 * each location, links each location to a data provider by foreign key, and passes the four point
 * columns to a shared geometry helper. Two points are flagged as geography and two as geometry,
 * and the constructor's conversion flag is passed along with each.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

internal sealed class LocationDataModelTypeConfiguration : IEntityTypeConfiguration<LocationDataModel>
{
    public bool TypeConversionRequired { get; }

    /// <summary>
    /// The flag is fixed at construction, so one configuration instance applies the same conversion
    /// choice to all four point properties.
    /// </summary>
    public LocationDataModelTypeConfiguration(bool typeConversionRequired)
    {
        TypeConversionRequired = typeConversionRequired;
    }

    public void Configure(EntityTypeBuilder<LocationDataModel> builder)
    {
        // Auto-include means every query for locations loads Building without an explicit Include,
        // which the mapping code relies on when it reads the building's fields.
        builder.Navigation(l => l.Building).AutoInclude();
        // There is no navigation property on either side, so the relationship exists only through
        // the DataProviderId column.
        builder.HasOne<DataProviderDataModel>()
            .WithMany()
            .HasForeignKey(l => l.DataProviderId);

        GeometryConfigurationHelper.AddGeometryConversion(
            builder.Property(entity => entity.GeoLocationPoint1),
            isGeography: true,
            TypeConversionRequired);
        GeometryConfigurationHelper.AddGeometryConversion(
            builder.Property(entity => entity.GeoLocationPoint2),
            isGeography: true,
            TypeConversionRequired);
        GeometryConfigurationHelper.AddGeometryConversion(
            builder.Property(entity => entity.GeometryPoint1),
            isGeography: false,
            TypeConversionRequired);
        GeometryConfigurationHelper.AddGeometryConversion(
            builder.Property(entity => entity.GeometryPoint2),
            isGeography: false,
            TypeConversionRequired);
    }
}
