/*
 * Stores VPN statistics reported by devices. The constructor registers a handler for VpnStats mux
 * messages, and each message is inserted into the SQL database and then acknowledged with a
 * generic reply.
 */
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.Logging;
using Ida.Server.McMessages;
using Ida.Server.Utils;
using log4net;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Contracts;
using System;
using System.Threading.Tasks;

namespace Ida.Server.Services;

internal sealed class VpnStatsService
{
    private readonly ILog log = LogManager.GetLogger(typeof(VpnStatsService));

    /// <summary>
    /// Static and lazy, so the connection string is read on the first message and shared by all
    /// instances.
    /// </summary>
    private static readonly Lazy<string> sqlConnectionString = new(() =>
        Container.GetService<IConfigurationService>().Get().GlobalConfiguration["sqlConnectionString"]);

    public VpnStatsService()
    {
        DeviceMuxMsg.RegisterProcessor(DeviceMessageSubtypeCode.VpnStats, this.ProcessMuxMessage);
    }

    private async Task ProcessMuxMessage(DeviceMuxMsg muxMsg, ICommConnection connection)
    {
        // The throttler handle is held until the method ends, so it covers both the insert and the
        // reply.
        using var _ = await MessageThrottler.WaitAsync();
        var message = muxMsg.Payload;

        try
        {
            await VpnStatsData.Insert(message, VpnStatsService.sqlConnectionString.Value);
            // The reply goes out only after a successful insert; on failure the error is logged
            // and the device gets no reply.
            connection.SendReply(muxMsg.CreateGenericReply(muxMsg.Id, string.Empty));
        }
        catch (Exception ex)
        {
            log.Error($"{RemoteCallMsg.CurrentConnection}: Error processing vpn stats: {message}: {ex}");
        }
    }
}
