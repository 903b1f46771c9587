/*
 * Registers Entity Framework mapping rules for access points. Their BSSIDs are loaded with every
 * access point query, and BSSID and placement rows are owned by an access point through an
 * AccessPointId foreign key, so deleting an access point deletes them too.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects;

internal static class AccessPointConfiguration
{
    public static void Configure(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<AccessPointDataModel>()
            .Navigation(c => c.BssIds)
            .AutoInclude();

        modelBuilder.Entity<AccessPointDataModel>()
            .HasMany(a => a.BssIds)
            .WithOne()
            .HasForeignKey(b => b.AccessPointId)
            .OnDelete(DeleteBehavior.Cascade);

        // A BSSID value may appear on only one row, so the same BSSID cannot be saved under two
        // access points.
        modelBuilder.Entity<BssIdDataModel>()
            .HasIndex(b => b.BssId)
            .IsUnique();

        modelBuilder.Entity<AccessPointDataModel>()
            .HasMany(a => a.AccessPointPlacementModels)
            .WithOne()
            .HasForeignKey(b => b.AccessPointId)
            .OnDelete(DeleteBehavior.Cascade);

        var builder = modelBuilder.Entity<BssIdDataModel>()
            .Property(b => b.SmartObjectDataSource);
        // The column name differs from the property name.
        builder.HasColumnName("SmartObjectDataSourceId");
        modelBuilder.Entity<BssIdDataModel>()
            .Ignore(b => b.IsReadOnly);
    }
}
