using Microsoft.EntityFrameworkCore;
using Domain.Entities;

namespace Infrastructure.Database;

public sealed class DorriRoDbContext : DbContext
{
    public DbSet<RamUsageEntity> RamUsageEntities { get; init; }
    public DbSet<ConfigEntity> ConfigEntities { get; init; }
    public DbSet<LocationEntity> LocationEntities { get; init; }
    public DbSet<BatteryEntity> BatteryEntities { get; init; }
    public DbSet<VpnStatusEntity> VpnStatusEntities { get; init; }
    public DbSet<InstalledAppEntity> InstalledAppEntities { get; init; }
    public DbSet<AppStorageUseEntity> AppStorageUseEntities { get; init; }
    public DbSet<WifiEntity> WifiEntities { get; init; }
    public DbSet<CpuUsageEntity> CpuUsageEntities { get; init; }
    public DbSet<CellularSignalEntity> CellularSignalEntities { get; init; }
    public DbSet<SmartBatteryEntity> SmartBatteryEntities { get; init; }
    public DbSet<GlobalSettingsEntity> GlobalSettingsEntities { get; init; }
    public DbSet<AppExceptionEntity> AppExceptionEntities { get; init; }
    public DbSet<LastAppStorageEntity> LastAppStorageEntities { get; init; }
    public DbSet<AppDataUsageEntity> AppDataUsageEntities { get; init; }
    public DbSet<DeviceDropEntity> DeviceDropEntities { get; init; }
    public DbSet<NetworkEntity> NetworkEntities { get; init; }
    public DbSet<WifiDefinitionEntity> WifiDefinitionEntities { get; init; }
    public DbSet<RebootEntity> RebootEntities { get; init; }
    public DbSet<SharedTopicEntity> SharedTopicEntities { get; init; }

    public DorriRoDbContext(DbContextOptions<DorriRoDbContext> options) : base(options) { }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        builder.Entity<RamUsageEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<ConfigEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.HasIndex(x => x.ConfigId).IsUnique();
            b.Property(x => x.Payload)
                .HasConversion(
                    v => DorriRoProtector.Protect(v),
                    v => DorriRoProtector.Unprotect(v));
        });

        builder.Entity<LocationEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<BatteryEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<VpnStatusEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<StorageUsageEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<WifiEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<ForegroundEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<InstalledAppEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.HasIndex(x => x.ExecutablePath)
                .IsUnique();
        });

        builder.Entity<AppStorageUseEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.HasIndex(x => x.AppId).IsUnique();
        });

        builder.Entity<CpuUsageEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<CellularSignalEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<SmartBatteryEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });

        builder.Entity<GlobalSettingsEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.HasIndex(x => x.Name).IsUnique();
        });

        builder.Entity<AppExceptionEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.HasIndex(x => x.AppId).IsUnique();
        });

        builder.Entity<LastAppStorageEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.HasIndex(x => x.PackageName).IsUnique();
        });
        
        builder.Entity<AppDataUsageEntity>(b => 
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });
        
        builder.Entity<DeviceDropEntity>(b => 
        { 
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });
        
        builder.Entity<NetworkEntity>(b => 
        { 
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });
            
        builder.Entity<WifiDefinitionEntity>(b => 
        {    
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });
        
        builder.Entity<RebootEntity>(b => 
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });
        
        builder.Entity<SharedTopicEntity>(b =>
        {
            b.HasKey(x => x.Id);
            b.Property(x => x.Id).ValueGeneratedOnAdd();
        });
    }
}
