using System.Collections.Generic;
using System.Threading.Tasks;
using LiveView.Xds.DTO;
using LiveView.Xds.Models;

namespace LiveView.Xds;

public interface ITowerInfoService
{
    /// <summary>
    /// Fetches tower info using public API.
    /// Based on country, network, area code, PCI and radio type.
    /// </summary>
    Task<TowerData?> GetTowerInfoAsync(int countryCode, int networkCode, int areaCode, string radioType, long cellId);

    /// <summary>
    /// Fetches tower info using public API.
    /// Based on country, network, area code, PCI and radio type.
    /// </summary>
    Task<List<TowerData>?> GetTowerInfoBulkAsync(List<TowerRequest> towers);

    /// <summary>
    /// Fetches tower info using internal api.
    /// </summary>
    Task<TowerData?> GetTowerInfoAsync(int? towerId);
}
