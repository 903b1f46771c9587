/*
 * Builds SQL Server context options once from the LocationService connection string and hands out
 * new LocationServiceContext instances that share those options. The connection string is
 * rewritten to turn on column encryption, retries on transient failures are enabled, and EF Core
 * logging goes to the injected logger factory.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LocationService.Database.Access.Framework;

internal class LocationServiceContextFactory : IDbContextFactory
{
    private readonly DbContextOptions<LocationServiceContext> _contextOptions;

    public LocationServiceContextFactory(IConfiguration configuration, ILoggerFactory loggerFactory)
    {
        var connectionString = configuration.GetConnectionString("LocationService");
        connectionString = SetAlwaysEncrypted(connectionString!);

        var builder = new DbContextOptionsBuilder<LocationServiceContext>();
        builder.UseSqlServer(
            connectionString,
            sqlOptions => sqlOptions
                .EnableRetryOnFailure());
        builder.UseLoggerFactory(loggerFactory);
        _contextOptions = builder.Options;
    }

    public IDbContext CreateContext()
    {
        // Each call returns a new context that the caller must dispose, so no context is shared
        // between calls.
        return new LocationServiceContext(_contextOptions);
    }

    #pragma warning disable S6580
    /// <summary>
    /// A blank string, or one that SqlConnectionStringBuilder rejects with ArgumentException, is
    /// returned unchanged, so encryption is only set on strings that parse.
    /// </summary>
    private static string SetAlwaysEncrypted(string connectionString, bool enable = true)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return connectionString;
        }

        try
        {
            var builder = new SqlConnectionStringBuilder(connectionString)
            {
                ColumnEncryptionSetting = enable
                    ? SqlConnectionColumnEncryptionSetting.Enabled
                    : SqlConnectionColumnEncryptionSetting.Disabled
            };

            return builder.ToString();
        }
        catch (ArgumentException)
        {
            return connectionString;
        }
    }
    #pragma warning restore S6580
}
