/*
 * Assembles a tenant's page layout from two stored procedures. LoadTenantInfo loads all chart rows
 * first, then the page rows. LoadPageInfo gives each page the charts whose CustomPageId matches
 * and initializes its maps, and the pages are wrapped in a TenantInfo.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services
{
    public class TenantService
    {
        private readonly IDatabase _dataBase;

        public TenantService(IDatabase database)
        {
            _dataBase = database;
        }

        public List<ChartInfo> LoadChartInfo()
        {
            var cmdChartInfo = _dataBase.StoredProcedures["xds_GetCustomChartInfo"];
            // Columns are read by position 0–2 as strings, so the procedure's column order must
            // match these assignments.
            var listChartInfo = cmdChartInfo.ExecuteCollection(record => new ChartInfo
            {
                CustomChartId = record.GetString(0),
                CustomPageId = record.GetString(1),
                ChartId = record.GetString(2)
            });

            return listChartInfo.ToList();
        }

        public TenantInfo LoadTenantInfo()
        {
            var listCharts = LoadChartInfo();
            var listPages = LoadPageInfo(listCharts);

            return new TenantInfo { Pages = listPages };
        }

        public List<PageInfo> LoadPageInfo(List<ChartInfo> listCharts)
        {
            var cmdPageInfo = _dataBase.StoredProcedures["xds_GetPageInfo"];
            var listPages = cmdPageInfo.ExecuteCollection(record => new PageInfo
            {
                UserId = record.GetString(0),
                PageId = record.GetString(1),
                CustomPageId = record.GetString(2),
                PageStoredProcedure = record.GetString(3)
            }).ToList();

            foreach (var pi in listPages)
            {
                // Matching uses exact string equality. A chart whose CustomPageId matches no page
                // is not attached anywhere.
                pi.Charts = listCharts.Where(x => x.CustomPageId == pi.CustomPageId).ToList();
                // Called only after Charts has been assigned for this page.
                pi.InitMaps();
            }

            return listPages;
        }
    }
}
