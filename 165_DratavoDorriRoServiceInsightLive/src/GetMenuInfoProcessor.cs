/*
 * Answers a "GetInitInfo" message by loading the user's menu data from the data provider and
 * copying its lists onto the incoming message. It then adds a location list fetched with a
 * help-desk token generated from the user's claims. That fetch runs under a one-slot semaphore
 * held by the instance. Any failure while getting locations is logged and swallowed, so the OK
 * response is still sent, with Locations left unset.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Location;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using Dratavo.DorriRo.Framework.Security.Clients;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal class GetMenuInfoProcessor: LiveViewMessageProcessorBase
{
    #region Data Members

    private ILiveViewDataProvider dataProvider;
    private ILocationClient locationClient;
    private ITokenGenerator tokenGenerator;
    private readonly SemaphoreSlim locationClientLock = new(1, 1);
    
    #endregion

    #region Lifetime

    public GetMenuInfoProcessor(ILiveViewDataProvider dataProvider, ILocationClient locationClient, ITokenGenerator tokenGenerator)
    {
        this.dataProvider = dataProvider;
        this.locationClient = locationClient;
        this.tokenGenerator = tokenGenerator;
    }

    #endregion

    #region ILiveViewMessageProcessor

    public override string MessageType => "GetInitInfo";

    public override async Task Process(LiveViewMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        Logger.InfoFormat("'{0}': LiveView service GetMenuInfo()", message.Connection);
        var userId = message.GetUserId();
        // The provider's reply goes through HandleXml before JSON parsing. Only the six list
        // properties below are copied from it, so other fields of the incoming message keep their
        // received values.
        var response = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(await dataProvider.GetMenuInfo(userId)));
        message.SystemViewList = response.SystemViewList;
        message.ViewList = response.ViewList;
        message.SavedList = response.SavedList;
        message.MCList = response.MCList;
        message.PlatformList = response.PlatformList;
        message.ConfigList = response.ConfigList;
        try
        {
            // Token generation sits inside the try, so a failure here also skips only the
            // locations and does not stop the OK response.
            var elevatedToken = tokenGenerator.GenerateHelpDeskToken(message.GetUserClaimIdentity());
            // ApplyToken changes the shared client connection, so later calls through this client
            // also use the elevated token; one request at a time holds it until its call answers.
            await locationClientLock.WaitAsync();
            try
            {
                locationClient.Connection.ApplyToken(elevatedToken);
                message.Locations =  await locationClient.GetLocations();
            }
            finally
            {
                // Releasing in finally means an exception from ApplyToken or GetLocations cannot
                // leave the semaphore held and block later requests forever.
                locationClientLock.Release();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Error while populating locations filter. {ErrorMessage}", ex);
        }

        message.SendOkResponse();
    }

    #endregion
}
