/*
 * Reads a device's collected location records from a REST endpoint, one page at a time. The client
 * registers a single named endpoint with its base class. GetCollectedLocationData calls that
 * endpoint repeatedly with skip and take parameters and gathers every page into one list. Paging
 * stops when skip reaches the total reported by the server, or when a page comes back shorter than
 * the page size of 2000.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.MobiControl.Contracts.PublicApi.CollectedData;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.Session.Services;

namespace LiveView.Xds.MobiControl;

internal sealed class MobiControlLiveViewClient : McPublicServiceClient, IMobiControlLiveViewClient
{
    /// <summary>
    /// Matches the Name registered in Endpoints. The request in GetCollectedLocationData passes the
    /// same text as a literal, so both must change together.
    /// </summary>
    internal const string GetCollectedData = "GetCollectedData";

    private static readonly ILog log = LogManager.GetLogger(typeof(MobiControlLiveViewClient));

    /// <summary>
    /// A new list is built on each read. The path template holds one placeholder, and the device id
    /// is passed as the trailing argument of each HttpGetAsync call.
    /// </summary>
    private static List<IEndPointConfig> Endpoints
    {
        get
        {
            List<IEndPointConfig> list = new List<IEndPointConfig>();
            list.Add(new EndPointConfigElement
            {
                Name = "GetCollectedData",
                Path = "api/devices/{0}/collectedData"
            });
            return list;
        }
    }

    public MobiControlLiveViewClient(IRestApiConfig config, System.Func<bool> checkLicenseFunc, IMemoryCache memoryCache)
        : base(config, checkLicenseFunc, memoryCache, Endpoints)
    {
    }

    public async Task<IEnumerable<CollectedLocation>> GetCollectedLocationData(string deviceId, string startDate, string endDate)
    {
        log.TraceBegin();
        int skip = 0;
        // Starts at int.MaxValue so that the first page is always requested, before any
        // X-Total-Count header has been seen.
        int totalCount = int.MaxValue;
        List<CollectedLocation> collectedData = new List<CollectedLocation>();
        while (totalCount > skip)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "startDate", startDate },
                { "endDate", endDate },
                { "builtInDataType", DeviceCollectedDataType.Location },
                { "includeTotalCount", true },
                { "skip", skip },
                { "take", 2000 }
            };
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("GetCollectedData", parameters, deviceId);
            BasicConnection.EnsureSuccessStatusCode(response);
            // Without the header, totalCount stays at int.MaxValue and only a short page ends the
            // loop. A non-numeric header value makes int.Parse throw.
            if (response.Headers.TryGetValues("X-Total-Count", out var values))
            {
                totalCount = int.Parse(values.First(), CultureInfo.InvariantCulture);
            }
            List<CollectedLocation> collectedLocations = await response.Content.ReadAsAsync<List<CollectedLocation>>();
            collectedData.AddRange(collectedLocations);
            // Example: 4500 records give requests at skip 0, 2000 and 4000, and the third request
            // returns 500 rows and breaks. With exactly 4000 records and the header present, the
            // loop test 4000 > 4000 ends the loop after two requests.
            if (collectedLocations.Count < 2000)
            {
                break;
            }
            skip += 2000;
        }
        log.TraceEnd();
        return collectedData ?? new List<CollectedLocation>();
    }
}
