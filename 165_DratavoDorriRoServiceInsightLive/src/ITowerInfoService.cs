/*
 * Declares tower data lookups in three forms: by country, network, area, radio and cell
 * identifiers; by one optional tower id; or in bulk from TowerRequest entries. Each result is
 * nullable, including every element of the bulk list.
 */
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.DTO;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public interface ITowerInfoService
    {
        Task<TowerData?> GetTowerInfoAsync(
            int countryCode,
            int networkCode,
            int areaCode,
            string radioType,
            long cellId);

        Task<List<TowerData?>> GetTowerInfoBulkAsync(List<TowerRequest> towers);
        Task<TowerData?> GetTowerInfoAsync(int? towerId);

    }
}
