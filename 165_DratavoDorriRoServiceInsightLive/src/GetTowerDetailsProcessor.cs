/*
 * Answers a "GetTwrDetails" message by looking up a tower through the tower info service and
 * copying its fields into a TowerDetails object on the message. Only messages whose Mode is "req"
 * are handled, and any other mode returns without sending any response. A missing tower gets a
 * "Tower not found" reply instead of the OK response.
 */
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
        // String equality here is ordinal and case-sensitive, so a mode of "REQ" or null falls
        // through with no reply at all.
        if(message.Mode == "req")
        {
            // An unknown tower id yields null, which is answered "Tower not found".
            var towerInfo = await towerInfoService.GetTowerInfoAsync(message.TowerId);
            if(towerInfo == null)
            {
                message.SendResponse("Tower not found");
                return;
            }
            // Latitude and Longitude are combined into a single LatLng, and every other field is
            // copied across one to one.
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
