/*
 * Maps the camera entities for Entity Framework Core. A camera owns many connections, the Rtsp and
 * Onvif connection kinds share one mapping and are told apart by ConnectionType, and each
 * connection has one credential.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Database.Access.Cameras;

internal static class CameraConfiguration
{
    public static void Configure(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Camera>()
            .HasMany(c => c.ConnectionInfo)
            .WithOne()
            .HasForeignKey(c => c.CameraId);

        // Rows whose ConnectionType is Rtsp load as RtspConnection, and rows whose ConnectionType
        // is Onvif load as OnvifConnection.
        modelBuilder.Entity<CameraConnection>()
            .HasDiscriminator(connection => connection.ConnectionType)
            .HasValue<RtspConnection>(CameraConnectionType.Rtsp)
            .HasValue<OnvifConnection>(CameraConnectionType.Onvif);

        modelBuilder.Entity<CameraConnection>()
            .HasOne(c => c.Credential)
            .WithOne()
            .HasForeignKey<CameraCredential>(c => c.CameraConnectionId);
        // The credential's primary key is also its foreign key, so a connection has at most one
        // credential row.
        modelBuilder.Entity<CameraCredential>()
            .HasKey(c => c.CameraConnectionId);

        // Auto-include makes every camera query also load its connections and their credentials,
        // without an explicit Include.
        modelBuilder.Entity<CameraConnection>()
            .Navigation(c => c.Credential)
            .AutoInclude();
        modelBuilder.Entity<Camera>()
            .Navigation(c => c.ConnectionInfo)
            .AutoInclude();
    }
}
