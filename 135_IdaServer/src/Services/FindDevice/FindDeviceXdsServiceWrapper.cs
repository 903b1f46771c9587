using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Collections.Concurrent;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Contains wrapper for the XdsService. Used to set the channel from a register call from
/// the XDS.
/// </summary>
internal class FindDeviceXdsServiceWrapper : IFindDeviceXdsServiceWrapper, IFindDeviceXdsService
{
    private readonly IFindDeviceXdsServiceFactory m_factory;
    private readonly ILogger m_logger;

    /// <summary>
    /// Contains servers, key is the XDS host ID, and the value is the XDS connection's proxy
    /// for the service.
    /// </summary>
    internal readonly ConcurrentDictionary<int, (IFindDeviceXdsService, ICommConnection)> Servers = new();

    public FindDeviceXdsServiceWrapper(ILogger<FindDeviceXdsServiceWrapper> logger, IFindDeviceXdsServiceFactory xdsService)
    {
        m_factory = xdsService;
        m_logger = logger;
    }

    /// <summary>
    /// Called when it receives a register call back from the XDS. It will set the channel
    /// on the connection.
    /// </summary>
    public void Register(ICommConnection connection, int currentHostId)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        var channel = m_factory.CreateChannel(connection);

        // A later register with the same host ID replaces the earlier channel and connection.
        Servers[currentHostId] = (channel, connection);
    }

    /// <summary>
    /// Only used to send results back to an initial request made. This is different than
    /// an LANDANIX Initiated FindDevice request.
    /// </summary>
    /// <param name="findDevicePayload">FindDevice JSON payload</param>
    /// <returns></returns>
    public async Task BroadcastToXdsAsync(string findDevicePayload)
    {
        ArgumentException.ThrowIfNullOrEmpty(findDevicePayload);
        CleanupDisconnectedChannels();

        // All servers are called in parallel with the same payload.
        var tasks = Servers.Values.Select(service => service.Item1.Process(findDevicePayload)).ToList();
        try
        {
            bool Handled(bool processed) => processed;
            // If no server reports the payload as handled, one random server is asked to process
            // it with forceExecution set.
            if (!(await Task.WhenAll(tasks)).Any(Handled))
            {
                // This throws when no server is registered; the exception is caught and logged
                // below.
                await GetRandomServer().Process(findDevicePayload, true);
            }
        }
        catch (Exception ex)
        {
            // A failure in any server's call, or in the fallback, is logged here and not rethrown.
            m_logger.LogError(ex, "One or more broadcast failed");
        }
    }

    /// <summary>
    /// Send the payload to the XDS, if there is more than one XDS then only one
    /// XDS will receive the payload.
    /// </summary>
    /// <param name="payload">FindDevice JSON message</param>
    /// <param name="forceExecution"></param>
    /// <returns></returns>
    public Task<bool> Process(string payload, bool forceExecution = false)
    {
        return GetRandomServer().Process(payload, forceExecution);
    }

    public Task<MapCredentials> GetMapCredentials()
    {
        return GetRandomServer().GetMapCredentials();
    }

    /// <summary>
    /// Send the payload to the XDS, if there is more than one XDS then only one
    /// XDS will receive the payload.
    /// </summary>
    /// <param name="payload">FindDevice JSON message</param>
    /// <param name="deviceId">Device ID to send the message to</param>
    /// <returns></returns>
    public bool Forward(string payload, string deviceId)
    {
        return GetRandomServer().Forward(payload, deviceId);
    }

    /// <summary>
    /// Disconnected entries are removed first so a random pick never lands on a dead connection;
    /// throws when none remain.
    /// </summary>
    public IFindDeviceXdsService GetRandomServer()
    {
        CleanupDisconnectedChannels();
        var services = Servers.Values.ToArray();
        if (services.Length == 0)
        {
            throw new InvalidOperationException("FindDeviceXdsService has not been registered.");
        }

        var selectedIndex = Random.Shared.Next(services.Length);
        return services[selectedIndex].Item1;
    }

    private void CleanupDisconnectedChannels()
    {
        foreach (var kvp in Servers)
        {
            // Removing while enumerating is allowed because ConcurrentDictionary enumeration does
            // not fail on concurrent changes.
            if (!kvp.Value.Item2.DataLink.IsConnected)
            {
                Servers.TryRemove(kvp);
            }
        }
    }
}
