#nullable disable
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Dratavo.Comm;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Landanix.Contracts.Messages.FindDeviceMessages;
using IndoorPositionLastKnown = Dratavo.DorriRo.LocationService.Database.Access.RawData.ILastKnownPositionRepository;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

/// <summary>
///     This class defines the set of common methods that are used by all implementations of the XDS
///     commands processors that are focused on GetNearbyDevices scenario.
/// </summary>
/// <typeparam name="TMessage">
///     The XAD to XDS command. Defines both request and response command context.
/// </typeparam>
internal abstract class GetNearbyDevicesBaseCommandProcessor<TMessage>(
    IFindDeviceDataProvider findDeviceDataProvider,
    IndoorPositionLastKnown indoorPositionRepository,
    IFindDeviceLandanixServiceClient landanixClient,
    ILog logger) : IFindDeviceXdsCommandProcessor where TMessage : FindDeviceBaseMessage
{
    private readonly IFindDeviceLandanixServiceClient _landanixClient = landanixClient;

    /// <summary>
    ///     Defines the type of XDS command that is able to be processed by an implementation of the command processor.
    /// </summary>
    public abstract string SupportedCommand { get; }

    /// <summary>
    ///     Provides a processor implementation with ability to extract a specific device ID from a command that is
    ///     processed by it.
    /// </summary>
    /// <param name="message">
    ///     The XAD to XDS message.
    /// </param>
    /// <returns>
    ///     Returns a string that represents the specific device ID that was taken from a command.
    /// </returns>
    protected abstract string RetrieveDeviceId(TMessage message);

    /// <summary>
    ///     Provides a processor implementation with ability to obtain the nearby devices according to the given command
    ///     context and the specific position.
    /// </summary>
    /// <param name="connection">
    ///     An instance that defines the XAD to XDS communication.
    /// </param>
    /// <param name="message">
    ///     The XAD to XDS message that defines the details of the search.
    /// </param>
    /// <param name="point">
    ///     The instance of device position to use.
    /// </param>
    /// <returns>
    ///     A task with instance of type <cref>NearbyDeviceData</cref> that defines the collection of devices that are
    ///     close to the provided device.
    /// </returns>
    protected abstract Task<NearbyDeviceData[]> GetNearbyDevices(IConnection connection, TMessage message, DeviceCoordinate point);

    protected IFindDeviceDataProvider FindDeviceDataProvider { get; } = findDeviceDataProvider;

    protected IndoorPositionLastKnown IndoorPositionRepository { get; } = indoorPositionRepository;

    protected ILog Logger { get; } = logger;

    /// <summary>
    ///     Processes the XAD to XDS messages using the GetNearbyDevices scenario.
    /// </summary>
    /// <param name="message">
    ///     The instance of <cref>FindDeviceBaseMessage</cref> incoming from XAD over XBR.
    /// </param>
    /// <param name="connection">
    ///     The existing XAD to XDS connection.
    /// </param>
    /// <returns>
    ///     Nothing.
    /// </returns>
    public async Task Process(FindDeviceBaseMessage message, IConnection connection)
    {
        Logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);

        if (message is TMessage requestMessage)
        {
            var deviceId = RetrieveDeviceId(requestMessage);
            var point = await ChoosePoint(deviceId);
            var devices = await GetNearbyDevices(connection, requestMessage, point);
            var commandResponse = CreateResponse(devices, requestMessage);
            SendMessage(deviceId, commandResponse, connection);
        }
        else
        {
            Logger.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);
        }
    }

    protected IEnumerable<NearbyDeviceData> MergePositions(
        IReadOnlyCollection<NearbyDeviceData> indoorPositions,
        IReadOnlyCollection<NearbyDeviceData> storedPositions)
    {
        var processedDeviceIds = new List<string>();
        foreach (var indoorPosition in indoorPositions)
        {
            processedDeviceIds.Add(indoorPosition.DeviceId);
            var storedPosition = storedPositions.FirstOrDefault(p => p.DeviceId == indoorPosition.DeviceId);
            if (storedPosition == null
                || storedPosition.LastLocation == null
                || !storedPosition.Time.HasValue
                || (indoorPosition.Time.HasValue && (storedPosition.Time.Value < indoorPosition.Time.Value)))
            {
                yield return indoorPosition;
            }
            else
            {
                yield return storedPosition;
            }
        }

        foreach (var storedPosition in storedPositions)
        {
            if (!processedDeviceIds.Contains(storedPosition.DeviceId))
            {
                yield return storedPosition;
            }
        }
    }

    private async Task<DeviceCoordinate> ChoosePoint(string deviceId)
    {
        try
        {
            // get two requests straight away
            var findDeviceRequest = FindDeviceDataProvider.GetDeviceCoordinate(deviceId);
            var indoorRequest = IndoorPositionRepository.GetLastKnownIndoorPosition(deviceId, CancellationToken.None);
            await Task.WhenAll(findDeviceRequest, indoorRequest);

            var indoor = indoorRequest.Result;
            var findDevice = findDeviceRequest.Result;
            if (indoor == null)
            {
                return findDevice;
            }

            return findDevice == null || findDevice.LastUpdated < indoor.Timestamp
                ? FromIndoor(indoor)
                : findDevice;
        }
        catch (Exception ex)
        {
            Logger.Error("Error while choosing device position", ex);
            return null;
        }
    }

    private NearbyDevicesResponse CreateResponse(NearbyDeviceData[] devices, TMessage message)
    {
        return new NearbyDevicesResponse
        {
            DeviceId = RetrieveDeviceId(message),
            Type = message.Type,
            Mode = "resp",
            SessionId = message.SessionId,
            State = message.State,
            Devices = devices is { Length: > 0 } ? devices : []
        };
    }

    private static DeviceCoordinate FromIndoor(Dratavo.DorriRo.LocationService.Framework.Contracts.Positions.IndoorPosition indoorPosition)
    {
        return new DeviceCoordinate(
            indoorPosition.Timestamp,
            Convert.ToDecimal(indoorPosition.Latitude),
            Convert.ToDecimal(indoorPosition.Longitude),
            indoorPosition.McDeviceId);
    }

    private void SendMessage(string deviceId, FindDeviceBaseMessage message, IConnection connection)
    {
        if (connection != null)
        {
            connection.SendOkResponse(message);
        }
        else
        {
            _landanixClient.SendMessageToDevice(deviceId, message);
        }
    }
}
