namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.Db;

/// <summary>
/// The database an Insight engine instance reads from, given by its connection string.
/// </summary>
public class MultiDatabaseProvider(string connectionString)
{
    public string ConnectionString { get; } = connectionString;
}
