/*
 * Sets up the EF Core model for smart object placements as one table-per-hierarchy mapping.
 * DeviceType picks CameraPlacementModel or AccessPointPlacementModel, FloorImageId links each row
 * to a LocationImageSource, and Position is stored as POINTZ. Each subtype's device id is
 * required.
 */
using Microsoft.EntityFrameworkCore;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.Database.Access.SmartObjectPlacement
{
    internal static class SmartObjectPlacementConfiguration
    {
        public static void Configure(ModelBuilder modelBuilder)
        {
            // Configure SmartObjectPlacementModel
            var smartObjectPlacementEntity = modelBuilder
                .Entity<SmartObjectPlacementModel>();
            // No navigation is named on either side. Deleting a LocationImageSource row cascades
            // to every placement whose FloorImageId points at it.
            smartObjectPlacementEntity.HasOne<LocationImageSource>()
                .WithMany()
                .HasForeignKey(c => c.FloorImageId)
                .OnDelete(DeleteBehavior.Cascade);

            // A row with DeviceType Camera loads as CameraPlacementModel and one with AccessPoint
            // loads as AccessPointPlacementModel. Saving a subtype writes the matching value.
            smartObjectPlacementEntity.
                HasDiscriminator(c => c.DeviceType)
                .HasValue<CameraPlacementModel>(SmartObjectType.Camera)
                .HasValue<AccessPointPlacementModel>(SmartObjectType.AccessPoint);
            
            // The column type is given explicitly instead of being inferred, so the database
            // provider must support POINTZ.
            smartObjectPlacementEntity
                .Property(c => c.Position)
                .HasColumnType("POINTZ");

            // Configure CameraPlacementModel
            modelBuilder.Entity<CameraPlacementModel>()
                .Property(c => c.CameraId)
                .IsRequired();

            // Configure AccessPointPlacementModel
            modelBuilder.Entity<AccessPointPlacementModel>()
                .Property(a => a.AccessPointId)
                .IsRequired();
        }
    }
}
