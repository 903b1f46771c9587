namespace Dratavo.DorriRo.LocationService.Database.Access.Framework;

/// <summary>
/// Defines the interface to create a database context.
/// </summary>
internal interface IDbContextFactory
{
    /// <summary>
    /// Creates a new instance of database context.
    /// </summary>
    IDbContext CreateContext();
}
