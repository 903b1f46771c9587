/*
 * Contract for asynchronous device lookups. Most queries return strings, while attributes, hunt
 * counts and home location come back typed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ida.Server.Common.Models;

namespace Ida.Server.InsightDB.Interfaces
{
    internal interface IFindDeviceData
    {
        Task<string> GetDeviceData(string mcDeviceId);

        Task<string> SearchDevice(string deviceId, string searchText, string configId);

        /// <summary>
        /// filter and selectedFilter are dynamic, so their shape is not checked at compile time.
        /// </summary>
        Task<string> GetDevicesByFilter(string deviceId, dynamic filter, dynamic selectedFilter, int showOffline);

        Task<string> GetAttributesByDeviceIds(IEnumerable<string> deviceIds);

        Task<DeviceAttribute[]> FetchDeviceAttributesAsync(string deviceId);
  
        Task<int> FetchDeviceHuntCountAsync(string deviceId);

        Task<DeviceHomeLocation> GetDeviceHomeLocationAsync(string deviceId);
    }
}
