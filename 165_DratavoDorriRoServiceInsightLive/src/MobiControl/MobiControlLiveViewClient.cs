/*
 * Fetches a device's location records from a MobiControl server through the REST connection the
 * base class sets up, paging through the collectedData endpoint. The static endpoint list maps the
 * GetCollectedData name to a path with a {0} placeholder, and each request passes the device id
 * along with that name. GetCollectedLocationData builds a query for each page and checks the
 * status. It reads the X-Total-Count header when present and appends the results of every page to
 * one list.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;

internal sealed class MobiControlLiveViewClient : McPublicServiceClient, IMobiControlLiveViewClient
{
    /// <summary>
    /// A new list is built on each read; the base constructor receives it, so every instance
    /// carries just the one collectedData route.
    /// </summary>
    private static List<IEndPointConfig> Endpoints
    {
        get => new(1)
        {
            new EndPointConfigElement
            {
                Name = GetCollectedData,
                Path = "api/devices/{0}/collectedData"
            }
        };
    }

    private static readonly ILog Log = LogManager.GetLogger(typeof(MobiControlLiveViewClient));
    /// <summary>
    /// Serves both as the endpoint name in the list above and as the key passed to HttpGetAsync,
    /// which keeps the two in step.
    /// </summary>
    internal const string GetCollectedData = nameof(GetCollectedData);

    public MobiControlLiveViewClient(int mcInstanceId, System.Version mcVersion, IRestApiConfig config, System.Func<bool> checkLicenseFunc, IMemoryCache memoryCache)
        : base(mcInstanceId, mcVersion, config, checkLicenseFunc, memoryCache, Endpoints)
    {
    }

    /// <summary>
    /// MobiControl 서버로부터 데이터를 가져옴
    /// </summary>
    /// <param name="deviceId"></param>
    /// <param name="startDate">YYYY-MM-dd</param>
    /// <param name="endDate">YYYY-MM-dd</param>
    /// <returns>Collected data</returns>
    public async Task<IEnumerable<CollectedLocation>> GetCollectedLocationData(string deviceId, string startDate, string endDate)
    {
        Log.TraceBegin();
        // Starts at int.MaxValue so the first request always runs; if the header never arrives,
        // only a short page ends the loop.
        var totalCount = int.MaxValue;
        var skip = 0;
        // Page size; a page that returns fewer rows than this is treated as the last one.
        var take = 2_000;
        var collectedData = new List<CollectedLocation>();

        // Pages until skip reaches the reported total or a page comes back short. For example, a
        // total of 4500 means requests at skip 0, 2000 and 4000, three calls in all.
        while (totalCount > skip)
        {
            var query = new Dictionary<string, object>
            {
                { "startDate", startDate },
                { "endDate", endDate },
                { "builtInDataType", DeviceCollectedDataType.Location },
                { "includeTotalCount", true },
                { "skip", skip },
                { "take", take }
            };
            using var response = await Connection.HttpGetAsync(GetCollectedData, query, deviceId);
            BasicConnection.EnsureSuccessStatusCode(response);

            if (response.Headers.TryGetValues("X-Total-Count", out var totalCountValues))
            {
                // The first header value replaces the total on every page; a non-numeric value
                // makes int.Parse throw.
                totalCount = int.Parse(totalCountValues.First(), CultureInfo.InvariantCulture);
            }
            var results = await response.Content.ReadAsAsync<List<CollectedLocation>>();
            collectedData.AddRange(results);
            // A short page stops the loop even if the total says more rows remain, e.g. a page of
            // 1500 rows ends it at once.
            if (results.Count < take)
            {
                break;
            }
            skip += take;
        }
        Log.TraceEnd();
        return collectedData ?? new List<CollectedLocation>();
    }
}
