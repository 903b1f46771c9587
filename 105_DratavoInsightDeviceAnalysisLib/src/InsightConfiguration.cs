/*
 * Holds process-wide static lookup data: the page list supplied through Init and a list of
 * datasources, with lookups by page id, datasource name and instance id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.DorriRo.Framework.Session.Contracts.Dto;
using System.Net.Http;
using System.Text.Json;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.Insight.DeviceAnalysis.Lib;

public static class InsightConfiguration
{
    private static List<PageInfo> _pageList;

    public static List<DatasourceInfo> Datasources { get; private set; } = new List<DatasourceInfo>();

    /// <summary>
    /// Init must run before any page lookup, because the lookups read _pageList. A null list is
    /// rejected, and a later call replaces the list for every caller.
    /// </summary>
    public static void Init(List<PageInfo> pageList)
    {
        if (pageList == null)
        {
            throw new Exception("Page Information missing");
        }
        _pageList = pageList;
    } // End of Init

    /// <summary>
    /// Yields the first datasource's McInstanceId, or an empty string when the list is empty or
    /// that id is null.
    /// </summary>
    public static string DefaultDatasource => Datasources.FirstOrDefault()?.McInstanceId ?? String.Empty;

    public static string GetPageStoredProcedureName(string pageId)
    {
        var page = GetPageInfo(pageId);

        return page.PageStoredProcedure;
    } // End of GetPageStoredProcedureName

    public static PageInfo GetPageInfo(string pageId)
    {
        // Page ids are compared with ordinal, case-sensitive equality. A missing page throws,
        // whereas the datasource lookups below return null.
        var result = _pageList.FirstOrDefault(x => x.PageId == pageId);

        if (result == null)
        {
            throw new Exception("Can't find info for pageId '" + pageId + "'");
        }

        return result;
    }

    public static DatasourceInfo GetDatasourceByName(string datasourceName)
    {
        return Datasources.FirstOrDefault(x => x.DataSourceName == datasourceName );
    }

    public static DatasourceInfo GetDatasourceById(string datasourceId)
    {
        return Datasources.FirstOrDefault(x => x.McInstanceId == datasourceId);
    }

} // End of InsightConfiguration
