/*
 * Loads per-page dashboard metadata from two stored procedures and joins it in memory.
 * LoadTenantInfo reads all chart rows first, then the page rows. It attaches to each page the
 * charts whose CustomPageId matches, and wraps the pages in a TenantInfo.
 */
using Dratavo.Data.SqlClient;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class TenantService
{
    readonly IDatabase _database;

    public TenantService(IDatabase database)
    {
        _database = database;
    }

    public List<ChartInfo> LoadChartInfo()
    {
        var cmd = _database.StoredProcedures["xds_GetCustomChartInfo"];
        // Columns are read as strings by position, 0 to 2, so the procedure's column order must
        // stay fixed.
        var listChartInfo = cmd.ExecuteCollection(record =>
        {
            var chartInfo = new ChartInfo
            {
                CustomChartId = record.GetString(0),
                CustomPageId = record.GetString(1),
                ChartId = record.GetString(2),
            };

            return chartInfo;
        }).ToList();

        return listChartInfo;
    }

    public TenantInfo LoadTenantInfo()
    {
        var listCharts = LoadChartInfo();
        // Charts are loaded first because LoadPageInfo needs the full list to attach charts to
        // each page.
        var listPages = LoadPageInfo(listCharts);

        var tenantInfo = new TenantInfo();
        tenantInfo.Pages = listPages;
        return tenantInfo;
    }

    public List<PageInfo> LoadPageInfo(List<ChartInfo> listCharts)
    {
        var cmd = _database.StoredProcedures["xds_GetPageInfo"];
        var listPageInfo = cmd.ExecuteCollection(record =>
        {
            var pageInfo = new PageInfo()
            {
                UserId = record.GetString(0),
                PageId = record.GetString(1),
                CustomPageId = record.GetString(2),
                PageStoredProcedure = record.GetString(3),
            };

            return pageInfo;
        }).ToList();

        foreach (var pi in listPageInfo)
        {
            // This is an exact, case-sensitive string match, and a page with no matching charts
            // gets an empty list. InitMaps runs only after Charts is set for that page.
            pi.Charts = listCharts
                        .Where(x => x.CustomPageId == pi.CustomPageId).ToList();
            pi.InitMaps();
        }

        return listPageInfo;
    }
}
