using Microsoft.EntityFrameworkCore;

namespace Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;

/// <summary>
/// The ServiceInstanceConfiguration class.
/// </summary>
internal static class ServiceInstanceConfiguration
{
    /// <summary>
    /// Configures the history.
    /// </summary>
    /// <param name="modelBuilder">The model builder.</param>
    public static void ConfigureHistory(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
    {
        // Turns the ServiceInstance table into a SQL Server system-versioned table, so every
        // change to a row is kept in a history table.
        modelBuilder.Entity<ServiceInstance>()
            .ToTable(t => t.IsTemporal(h =>
            {
                // The period columns are named ValidFrom and ValidTo; queries over the history
                // depend on these names.
                h.HasPeriodStart("ValidFrom");
                h.HasPeriodEnd("ValidTo");
            }));
    }
}
