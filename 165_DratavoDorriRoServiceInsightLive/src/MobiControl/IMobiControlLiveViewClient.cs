/*
 * Defines collected-data enums and a client that fetches a device's collected locations between a
 * start date and an end date, both passed as strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl
{
    public enum CollectedDataKind
    {
        Location
    }
    /// <summary>
    /// The collected data types.
    /// </summary>
    public enum DeviceCollectedDataType
    {
        /// <summary>
        /// This value is set explicitly to -6, so it differs from CollectedDataKind.Location, whose
        /// implicit value is 0.
        /// </summary>
        Location = -6
    }
    public interface IMobiControlLiveViewClient
    {
        Task<IEnumerable<CollectedLocation>> GetCollectedLocationData(string deviceId, string startDate, string endDate);
  
    }
}
