/*
 * EF Core context for the location service tables. It exposes each table as a DbSet and implements
 * IDbContext with generic query, find, update and delete helpers over Set<TEntity>(). Model
 * building applies shared configuration classes and switches geometry columns to text conversion
 * when IsTypeConversionRequired is true. It also adds ValidFrom and ValidTo period columns to
 * entities with history. By convention, every DateTime property goes through UtcValueConverter.
 * Changes made through AddOrUpdate, SetValues, Delete and DeleteRange are only marked on the
 * change tracker and reach the database when changes are saved.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.Cameras;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.DbVersions;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;
using Dratavo.DorriRo.LocationService.Database.Access.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Database.Access.SmartObjects;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.Database.Access.Framework;

#pragma warning disable SA1649
internal class LocationServiceContext : DbContext, IDbContext
#pragma warning restore SA1649
{
    /// <summary>
    /// EF Core assigns every DbSet property when the context is constructed; the null! initializers
    /// only silence nullable warnings.
    /// </summary>
    public DbSet<SchemaVersion> SchemaVersions { get; set; } = null!;

    public DbSet<ServiceInstance> ServiceInstances { get; set; } = null!;

    public DbSet<ServiceInstanceDns> ServiceInstanceDnses { get; set; } = null!;

    public DbSet<LocationDataModel> Locations { get; set; } = null!;

    public DbSet<Building> Buildings { get; set; } = null!;

    public DbSet<FilterSettingsModel> FilterSettings { get; set; } = null!;

    public DbSet<FilterAllowedOperatingSystems> FilterAllowedOperatingSystems { get; set; } = null!;

    public DbSet<DataProviderTypeLookup> DataProviderTypeLookup { get; set; } = null!;

    public DbSet<DataProviderEndpoint> DataProviderEndpoints { get; set; } = null!;

    public DbSet<DataProviderDataModel> DataProviders { get; set; } = null!;

    public DbSet<DataProviderCredentialDetailDataModel> DataProviderCredentialDetails { get; set; } = null!;

    public DbSet<DataProviderCredentialDataModel> DataProviderCredentials { get; set; } = null!;

    public DbSet<LocationImageSource> LocationImages { get; set; } = null!;

    public DbSet<GpsZone> GpsZones { get; set; } = null!;

    public DbSet<Camera> Cameras { get; set; } = null!;

    public DbSet<OnvifConnection> OnvifConnection { get; set; } = null!;

    public DbSet<RtspConnection> RtspConnections { get; set; } = null!;

    public DbSet<CameraCredential> CameraCredentials { get; set; } = null!;

    public DbSet<SmartObjectPlacementModel> SmartObjectPlacement { get; set; } = null!;

    public DbSet<AccessPointDataModel> AccessPoints { get; set; } = null!;

    public DbSet<BssIdDataModel> BssId { get; set; } = null!;

    public DbSet<SmartObjectDataSourceLookup> SmartObjectDataSourceLookUp { get; set; } = null!;

    public LocationServiceContext(DbContextOptions<LocationServiceContext> context)
        : base(context)
    {
    }

    /// <summary>
    /// Results are not tracked, so edits to them are not saved. Rows with the same key in one query
    /// still resolve to a single instance.
    /// </summary>
    public IQueryable<TEntity> GetQuery<TEntity>()
        where TEntity : class => Set<TEntity>().AsNoTrackingWithIdentityResolution();

    /// <summary>
    /// Unlike GetQuery and ExecuteQueryAsync, this runs the query on the tracked set, so loaded
    /// entities can be changed and saved through this context.
    /// </summary>
    public Task<TResult> LoadEntities<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> query)
        where TEntity : class => query(Set<TEntity>());

    /// <summary>
    /// FindAsync returns an entity already tracked by this context without a round trip. Otherwise
    /// it queries by primary key and gives null when nothing matches. The id type must match the
    /// entity's key type.
    /// </summary>
    public ValueTask<TEntity?> Get<TEntity>(short id)
        where TEntity : class => Set<TEntity>().FindAsync(id);

    public ValueTask<TEntity?> Get<TEntity>(int id)
        where TEntity : class => Set<TEntity>().FindAsync(id);

    public ValueTask<TEntity?> Get<TEntity>(Guid id)
        where TEntity : class => Set<TEntity>().FindAsync(id);

    public Task<TResult> ExecuteQueryAsync<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> queryBuilder)
        where TEntity : class => queryBuilder(Set<TEntity>().AsNoTrackingWithIdentityResolution());

    /// <summary>
    /// Temporal queries need the entity mapped as a SQL Server temporal table. This one returns the
    /// row versions that were current at some point between from and to.
    /// </summary>
    public Task<TResult> ExecuteTemporalQueryAsync<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> query, DateTime from, DateTime to)
        where TEntity : class => query(Set<TEntity>().TemporalFromTo(from, to));

    /// <summary>
    /// Returns each row as it stood at the given instant.
    /// </summary>
    public Task<TResult> ExecuteTemporalQueryAsync<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> query, DateTime at)
        where TEntity : class => query(Set<TEntity>().TemporalAsOf(at));

    /// <summary>
    /// Update marks the entity and its reachable graph Modified, or Added where a generated key is
    /// still unset, so one call covers both insert and update.
    /// </summary>
    public void AddOrUpdate<TEntity>(TEntity entity)
        where TEntity : class => Set<TEntity>().Update(entity);

    /// <summary>
    /// Only the given properties are written by the next save; the other columns keep their stored
    /// values.
    /// </summary>
    public void SetValues<TEntity>(TEntity entity, params Expression<Func<TEntity, object?>>[] properties)
        where TEntity : class
    {
        // Attach starts the entity as Unchanged, so only the properties flagged below become part
        // of the update. Attach throws if another instance with the same key is already tracked.
        var entry = Attach(entity);
        foreach (var property in properties)
        {
            entry.Property(property).IsModified = true;
        }
    }

    /// <summary>
    /// Remove only marks the entity Deleted; the row is removed when changes are saved.
    /// </summary>
    public void Delete<TEntity>(TEntity entity)
        where TEntity : class => Set<TEntity>().Remove(entity);

    public void DeleteRange<TEntity>(List<TEntity> entities)
        where TEntity : class => Set<TEntity>().RemoveRange(entities);

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);
        // With this convention every DateTime property is written as-is and read back with Kind
        // set to Utc.
        configurationBuilder
            .Properties<DateTime>()
            .HaveConversion<UtcValueConverter>();
    }

    /// <summary>
    /// Derived contexts override these switches to change column types or drop temporal support for
    /// providers that differ from SQL Server. Geometry goes through WKT text, since the SQL Server
    /// spatial type plugin is not used.
    /// </summary>
    protected virtual bool IsTypeConversionRequired => true;

    /// <summary>
    /// When this is false, the ServiceInstance history mapping is skipped, but the ValidFrom and
    /// ValidTo columns from AddHistory are still added.
    /// </summary>
    protected virtual bool SupportsTemporalTables => true;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        DataProviderConfiguration.Configure(modelBuilder);
        SmartObjectPlacementConfiguration.Configure(modelBuilder);
        CameraConfiguration.Configure(modelBuilder);
        AccessPointConfiguration.Configure(modelBuilder);

        // Locations and buildings receive the conversion flag through the constructors of their
        // type configurations, not through the block below.
        var typeConfiguration = new LocationDataModelTypeConfiguration(IsTypeConversionRequired);
        typeConfiguration.Configure(modelBuilder.Entity<LocationDataModel>());

        var buildingTypeConfiguration = new BuildingTypeConfiguration(IsTypeConversionRequired);
        buildingTypeConfiguration.Configure(modelBuilder.Entity<Building>());

        // Zones and placements carry geometry too, so they take the same text conversion.
        if (IsTypeConversionRequired)
        {
            modelBuilder.Entity<GpsZone>().Property(z => z.Points).AddGeometryConversion(true, true);
            modelBuilder.Entity<SmartObjectPlacementModel>().Property(p => p.Position).AddGeometryConversion(false, true);
        }

        if (SupportsTemporalTables)
        {
            ServiceInstanceConfiguration.ConfigureHistory(modelBuilder);
        }

        // These calls run regardless of SupportsTemporalTables, so every listed entity gets
        // ValidFrom and ValidTo shadow properties. Derived contexts can change this by overriding
        // AddHistory.
        AddHistory<Building>(modelBuilder);
        AddHistory<LocationImageSource>(modelBuilder);
        AddHistory<DataProviderDataModel>(modelBuilder);
        AddHistory<LocationDataModel>(modelBuilder);
        AddHistory<DataProviderCredentialDetailDataModel>(modelBuilder);
        AddHistory<GpsZone>(modelBuilder);
        AddHistory<SmartObjectPlacementModel>(modelBuilder);
        AddHistory<Camera>(modelBuilder);
        AddHistory<CameraConnection>(modelBuilder);
        AddHistory<AccessPointDataModel>(modelBuilder);
        AddHistory<BssIdDataModel>(modelBuilder);
    }

    /// <summary>
    /// Adds the two period columns as required datetime2 shadow properties.
    /// ValueGeneratedOnAddOrUpdate keeps EF Core from sending values for them on insert or update,
    /// so the database supplies them.
    /// </summary>
    protected virtual void AddHistory<TEntity>(ModelBuilder modelBuilder)
        where TEntity : class
    {
        modelBuilder.Entity<TEntity>()
            .Property<DateTime>("ValidFrom")
            .HasColumnType("datetime2")
            .ValueGeneratedOnAddOrUpdate()
            .HasColumnName("ValidFrom")
            .IsRequired();

        modelBuilder.Entity<TEntity>()
            .Property<DateTime>("ValidTo")
            .HasColumnType("datetime2")
            .ValueGeneratedOnAddOrUpdate()
            .HasColumnName("ValidTo")
            .IsRequired();
    }
}
