/*
 * Receives find-device messages from two entry points and dispatches them to command processors
 * chosen by message type. Process(IConnection, Stream) decodes raw connection frames as UTF-8
 * JSON. Process(string, bool) handles payloads without a connection, and first checks that the
 * message's hunt session is held by this server. Both paths end in a processor taken from
 * _processors. Forward passes payloads on to a device's LANDANIX server. Closing a connection
 * unlocks every hunt session the session manager had tied to it. The remaining members pass
 * straight through to the data provider or the credentials provider.
 */
using System.Text;
using log4net;

using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;
using LibModels = Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindDeviceService : IFindDeviceXdsService, IFindDeviceService, IProtocolHandler
{
    private readonly ILog _log = LogManager.GetLogger(typeof(FindDeviceService));

    private readonly IFindDeviceConnectionManager _connectionManager;
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;
    private readonly IFindDeviceLandanixServiceClient _landanixServiceClient;
    private readonly Dictionary<string, IFindDeviceXdsCommandProcessor> _processors;
    private readonly ICloudCredentialsProvider _cloudCredentialsProvider;
    private readonly IHuntSessionManager _huntSessionManager;

    public FindDeviceService(
        IFindDeviceConnectionManager connectionManager,
        IFindDeviceDataProvider findDeviceDataProvider,
        IFindDeviceLandanixServiceClient landanixServiceClient,
        ICloudCredentialsProvider cloudCredentialsProvider, IEnumerable<IFindDeviceXdsCommandProcessor> processors,
        IHuntSessionManager huntSessionManager)
    {
        _connectionManager = connectionManager;
        _findDeviceDataProvider = findDeviceDataProvider;
        _landanixServiceClient = landanixServiceClient;
        _cloudCredentialsProvider = cloudCredentialsProvider;
        _huntSessionManager = huntSessionManager;
        // ToDictionary throws on duplicate keys, so two processors reporting the same
        // SupportedCommand make construction fail; keys use the default case-sensitive string
        // comparison.
        _processors = processors.ToDictionary(p => p.SupportedCommand);

        // Registration happens inside the constructor, so the service is exposed through the
        // channel factory as soon as it is built, with CommConnectionsHelper.EnsureAuthenticated
        // passed along.
        ServiceChannelFactory.RegisterService<IFindDeviceXdsService>(this, false, CommConnectionsHelper.EnsureAuthenticated);
    }

    #region IProtocolHandler
    public void OnConnected(IConnection connection)
    {
    }

    public void OnClosed(IConnection connection)
    {
        // Releases, in the data store, every hunt session the session manager had recorded for
        // this connection.
        UnlockHuntSession(connection);
    }

    public bool Process(IConnection connection, Stream stream)
    {
        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        // Reads everything remaining from the current position, so a stream that has already been
        // partly consumed yields only its rest.
        var bytes = stream.ReadBytes((int)(stream.Length - stream.Position));
        var message = FindDeviceBaseMessage.FromJson(Encoding.UTF8.GetString(bytes.Array, 0, bytes.Count));
        Process(message, connection);
        // Reports the frame as handled even when processing failed, because the internal Process
        // overload logs errors and does not rethrow them.
        return true;
    }

    #endregion

    #region IFindDeviceService


    public string GetEmailHistory()
    {
        return _findDeviceDataProvider.GetEmailHistory();
    }


    public void LogEmailHistory(int profileId, LibModels.RiskType riskType, DateTime sentAt)
    {
        _findDeviceDataProvider.LogEmailHistory(profileId, riskType, sentAt);
    }

    public string GetProfileReport(int profileId, DateTime lastReportTime)
    {
        return _findDeviceDataProvider.GetProfileReport(profileId, lastReportTime);
    }

    public string GetHomeLocations(int profileId, Guid userId)
    {
        return _findDeviceDataProvider.GetHomeLocations(profileId, userId);
    }

    public async Task<bool> Process(string findDevicePayload, bool forceExecution = false)
    {
        ArgumentNullException.ThrowIfNull(findDevicePayload, nameof(findDevicePayload));

        var message = FindDeviceBaseMessage.FromJson(findDevicePayload);

        // A SessionId of 0 counts as sessionless and always passes; a non-zero session not held by
        // this server's session manager returns false unless forceExecution is set, and a null
        // message skips the check.
        if (message != null && !IsSessionInServer(message) && !forceExecution)
        {
            _log.DebugFormat("Session {0} not in server", message.SessionId);
            return false;
        }

        try
        {
            if (message != null && _processors.TryGetValue(message.Type, out var fdProcessor))
            {
                // connection is passed as null, so processors that check for it reply through the
                // LANDANIX client instead of a direct connection.
                await fdProcessor.Process(message, null);
            }
            else
            {
                // Falls back to the synchronous overload, which logs an unknown type as an error.
                Process(message, null);
            }
        }
        catch (Exception ex)
        {
            _log.Error($"Error while processing message of type: {message?.Type}", ex);
        }

        // true means the message was accepted for processing, not that it succeeded; exceptions
        // above are only logged.
        return true;

    }

    /// <summary>Messages sent to the server will be forwarded to PRIDARA.</summary>
    public bool Forward(string findDevicePayload, string deviceId)
    {
        ArgumentException.ThrowIfNullOrEmpty(findDevicePayload);
        ArgumentException.ThrowIfNullOrEmpty(deviceId);

        var landanixClient = _landanixServiceClient.GetLandanixServer(deviceId);
        // Returns false both when the device has no connected LANDANIX server and when that server
        // rejects the forward.
        return landanixClient != null && landanixClient.ForwardToPridara(findDevicePayload, deviceId);
    }

    public async Task<MapCredentials> GetMapCredentials()
    {
        var key = await _cloudCredentialsProvider.GetKey(false);
        var clientId = _cloudCredentialsProvider.GetClientId();
        return new MapCredentials() { Key = key, ClientId = clientId };
    }

    #endregion

    internal virtual void Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        try
        {
            if (_processors.TryGetValue(message.Type, out var fdProcessor))
            {
                // Blocks the calling thread until the processor's task completes, which keeps
                // frame handling synchronous.
                fdProcessor.Process(message, connection).GetAwaiter().GetResult();
            }
            else
            {
                // Thrown into the catch below, so an unknown type only produces an error log
                // entry.
                throw new InvalidOperationException("Unknown message type " + message.Type);
            }
        }
        catch (Exception ex)
        {
            _log.Error(ex);
        }
    }

    private void UnlockHuntSession(IConnection connection)
    {
        // RemoveSession(connection) returns the sessions that were tied to this connection, and
        // each one is unlocked in the data provider.
        foreach (var sessionToClose in _huntSessionManager.RemoveSession(connection))
        {
            _findDeviceDataProvider.UnlockSession(sessionToClose);
        }
    }

    private bool IsSessionInServer(FindDeviceBaseMessage message)
    {
        // Session 0 counts as present, which lets messages that do not belong to a hunt session
        // through.
        return message.SessionId == 0 || _huntSessionManager.TryGetSession(message.SessionId, out var _);
    }
}
