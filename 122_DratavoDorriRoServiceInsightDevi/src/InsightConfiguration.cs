/*
 * Holds process-wide page and datasource settings in static state and answers lookups against
 * them. Init must run before any page lookup, because the page list stays null until then and
 * FirstOrDefault on a null source throws. Page lookups throw when no page matches, while
 * datasource lookups return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib
{
    public static class InsightConfiguration
    {
        private static List<PageInfo> _pageList;

        /// <summary>
        /// Nothing shown here assigns Datasources; it starts empty, so DefaultDatasource falls back
        /// to an empty string and both datasource lookups return null.
        /// </summary>
        public static List<DatasourceInfo> Datasources { get; private set; } = new List<DatasourceInfo>();

        public static void Init(List<PageInfo> pageList)
        {
            if (pageList == null)
            {
                throw new Exception($"Page Information missing");
            }

            _pageList = pageList;
        }

        /// <summary>
        /// Only the first datasource counts. An empty string is also returned when that entry's
        /// McInstanceId is null.
        /// </summary>
        public static string DefaultDatasource => Datasources.FirstOrDefault()?.McInstanceId ?? string.Empty;

        public static string GetPageStoredProcedureName(string pageId) => GetPageInfo(pageId).PageStoredProcedure;

        public static PageInfo GetPageInfo(string pageId)
        {
            // String == compares ordinally and case-sensitively, so a pageId differing only in
            // case finds no page and leads to the exception below.
            var page = _pageList.FirstOrDefault(x => x.PageId == pageId);
            if (page == null)
            {
                throw new Exception($"Can't find info for pageId '{pageId}'");
            }

            return page;
        }
        
        public static DatasourceInfo GetDatasourceByName(string datasourceName)
        {
            return Datasources.FirstOrDefault(x=>x.DataSourceName == datasourceName);
        }
        
        public static DatasourceInfo GetDatasourceById(string datasourceId)
        {
            return Datasources.FirstOrDefault(x=>x.McInstanceId == datasourceId);
        }
    }
}
