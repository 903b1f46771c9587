/*
 * Stores watch-list messages from devices. A handler registered at construction for WatchListMsg
 * mux messages parses each JSON payload, inserts it into the SQL database and acknowledges it with
 * a generic reply.
 */
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.Logging;
using Ida.Server.McMessages;
using Ida.Server.Utils;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.Service.Client;
using Landanix.Contracts;
using System;
using System.Dynamic;
using System.Threading.Tasks;

namespace Ida.Server.Services;

internal sealed class WatchListService
{
    private static readonly ILogger logger = ApplicationLogging.CreateLogger<WatchListService>();

    private static readonly Lazy<string> sqlConnectionString = new(() =>
        Container.GetService<IConfigurationService>().Get().GlobalConfiguration["sqlConnectionString"]);

    public WatchListService()
    {
        // Registration happens only here, so these messages are handled only once an instance has
        // been created.
        DeviceMuxMsg.RegisterProcessor(DeviceMessageSubtypeCode.WatchListMsg, this.ProcessMuxMessage);
    }

    private async Task ProcessMuxMessage(DeviceMuxMsg muxMsg, ICommConnection connection)
    {
        using var _ = await MessageThrottler.WaitAsync();
        var message = muxMsg.Payload;

        try
        {
            // Parsing sits inside the try, so a malformed payload is logged with its raw text just
            // like a failed insert, and no reply is sent.
            await WatchListData.Insert(WatchListMessage.FromJson(message),
                                        WatchListService.sqlConnectionString.Value);

            connection.SendReply(muxMsg.CreateGenericReply(muxMsg.Id, string.Empty));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{Connection}: Error processing watchlist: {Payload}",
                                RemoteCallMsg.CurrentConnection, message);
        }
    }
}
