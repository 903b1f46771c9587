// Stands in for the Insight analytics engine (Initiator / engine instance / chart configs), which
// no part of this tree holds: it keeps what it is initialised with and knows no charts of its own.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.Db;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public class MachineInfo
{
    public string MacAddress { get; set; }
    public string BranchCode { get; set; }
    public string MachineCode { get; set; }
    public string OsVersion { get; set; }
}

/// <summary>
/// A live chart of a baseline.
/// </summary>
public record ChartConfig : DashChartConfig;

public class HostFacts
{
    public string ServerName { get; set; }
}

/// <summary>
/// An initialised engine: the database it reads and the charts its baselines hold.
/// </summary>
public class InsightInstance(IConfigService configService, MultiDatabaseProvider database, string userAgent)
{
    public IConfigService ConfigService { get; } = configService;
    public MultiDatabaseProvider Database { get; } = database;
    public string UserAgent { get; } = userAgent;
    public HostFacts HostFacts { get; } = new() { ServerName = database.ConnectionString };

    public Dictionary<string, ChartConfig[]> GetChartConfig(string serverName, string baselineId, bool expand) => [];
}

public static class Initiator
{
    public static InsightInstance Instance { get; private set; }

    public static void PerformInitialization(MachineInfo machineInfo, IConfigService configService, MultiDatabaseProvider database, string userAgent)
        => Instance = new InsightInstance(configService, database, userAgent);
}

public static class ConfigServiceExtensions
{
    /// <summary>
    /// The charts of an OS baseline's app in the stored dashboard configuration, by page id.
    /// </summary>
    public static Dictionary<string, ChartConfig[]> GetOSChartConfig(this IConfigService configService, string id, bool expand)
    {
        var config = JsonSerializer.Deserialize<DashboardConfig>(configService.GetConfig(System.Guid.Empty), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        return config?.Apps.Where(a => a.Id == id).SelectMany(a => a.Pages)
                   .ToDictionary(p => p.Id, p => p.Charts.Select(c => new ChartConfig { Id = c.Id, Name = c.Name, BaselineId = c.BaselineId }).ToArray()) ?? [];
    }

    /// <summary>
    /// The connection string of a named connection, from the application configuration.
    /// </summary>
    public static string GetDBConnectionStringByName(this IConfigService configService, string name)
        => System.Configuration.ConfigurationManager.ConnectionStrings[name]?.ConnectionString;
}
