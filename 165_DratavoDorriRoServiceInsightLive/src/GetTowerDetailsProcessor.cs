using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal class GetTowerDetailsProcessor : LiveViewMessageProcessorBase
{
    private ITowerInfoService towerInfoService;

    public GetTowerDetailsProcessor(ITowerInfoService towerInfoService)
    {
        this.towerInfoService = towerInfoService;
    }

    public override string MessageType => "GetTwrDetails";

    public override async Task Process(LiveViewMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        Logger.InfoFormat("{0}: LiveView service GetTowerDetails()", message.Connection);
        // Only "req" mode is answered; any other mode returns without sending a response.
        if(message.Mode == "req")
        {
            // The service result is used without a null check, so an unknown tower id must not
            // yield null here.
            var towerInfo = await towerInfoService.GetTowerInfoAsync(message.TowerId);
            message.TowerInfo = new TowerDetails()
            {
                TowerId = towerInfo.TowerId,
                CountryCode = towerInfo.CountryCode,
                NetworkCode = towerInfo.NetworkCode,
                AreaCode = towerInfo.AreaCode,
                RadioType = towerInfo.RadioType,
                CellTowerId = towerInfo.CellTowerId,
                Range = towerInfo.Range,
                LatLng = new LatLng(towerInfo.Latitude, towerInfo.Longitude),
                Carrier = towerInfo.Carrier,
                Country = towerInfo.Country,
                Source = towerInfo.Source
            };
            message.SendOkResponse();
        }
    }
}
