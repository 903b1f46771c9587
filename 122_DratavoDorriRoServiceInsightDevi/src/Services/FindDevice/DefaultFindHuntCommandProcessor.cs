/*
 * Handles an incoming hunt message by logging it and passing it, with its connection, to
 * HandleHuntMessage inherited from HuntBaseCommandProcessor. The constructor gives that base class
 * a logger for this type, the data provider, the session manager and the service client.
 */
using System.Threading.Tasks;
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

/// <summary>
/// Processes Hunt commands
/// </summary>
internal class DefaultFindHuntCommandProcessor : HuntBaseCommandProcessor, IFindDeviceXdsCommandProcessor
{
    public DefaultFindHuntCommandProcessor(IFindDeviceDataProvider findDeviceDataProvider,
        IHuntSessionManager huntSessionManager,
        IFindDeviceLandanixServiceClient findDeviceLandanixServiceClient) : base(LogManager.GetLogger(typeof(DefaultFindHuntCommandProcessor)),
        findDeviceDataProvider,
        huntSessionManager,
        findDeviceLandanixServiceClient)
    {
    }

    public string SupportedCommand { get; set; }

    /// <summary>
    /// Runs synchronously and returns an already completed task, so an exception from
    /// HandleHuntMessage is thrown from this call itself, not stored in the task.
    /// </summary>
    public Task Process(FindDeviceBaseMessage message, IConnection connection)
    {
        Logger.DebugFormat("{0}: {1}", connection, $"Processing incoming {SupportedCommand} command.");
        HandleHuntMessage(message, connection);

        return Task.CompletedTask;
    }
}
