using Ida.Server.Common;
using Ida.Server.Common.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text.Json;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Processes config change messages and groups them by device. The post processor will collect all
/// the config changes and device IDs then batch the messages and dispatch the messages to the appropriate handler.
/// This reduces the number of messages sent and thus will improve performance as clients will
/// be able to save the incoming configs in one DB transaction.
/// </summary>
internal class FindDevicePostProcessor : IPostProcessor, IDisposable
{
    private readonly Dictionary<string, IFindDeviceMessageDispatcher> m_messageTypeToDispatcher;
    private readonly ITimer m_timer;
    /// <summary>
    /// Not readonly because the timer callback swaps the whole dictionary atomically to take the
    /// pending batch.
    /// </summary>
    private ConcurrentDictionary<Guid, ConfigInfo> m_configsToProcess = new();
    private readonly object m_configsLock = new();

    public string ConfigType => "profFD";

    public FindDevicePostProcessor(
        IEnumerable<IFindDeviceMessageDispatcher> dispatchers,
        IConfigurationService configService,
        TimeProvider timeProvider)
    {
        // ToDictionary throws on duplicate MessageType, so each dispatcher type may be registered
        // only once.
        m_messageTypeToDispatcher = dispatchers.ToDictionary(p => p.MessageType);
        var section = configService.Get().AppConfiguration.GetSection("agent_server");
        var checkPeriod = section.GetValue("device_config_update_check_period", TimeSpan.FromSeconds(30));
        // The timer fires at half the configured period, e.g. the 30 second default gives a 15
        // second tick, so a queued change waits at most about one half-period before dispatch.
        var halfCheckPeriod = TimeSpan.FromTicks(checkPeriod.Ticks / 2);
        // The first tick is delayed one minute after construction.
        m_timer = timeProvider.CreateTimer(dispatchTimerCallback, null,
            TimeSpan.FromMinutes(1), halfCheckPeriod);
    }

    public void Dispose()
    {
        m_timer.Dispose();
    }

    /// <summary>
    /// Receives notification of the config change and queues it up for later processing
    /// </summary>
    /// <param name="deviceId">Device the config is for</param>
    /// <param name="config"></param>
    public void UpdatedConfig(string deviceId, ConfigChangeEntry config)
    {
        // Changes are grouped by ConfigId; repeated updates for the same config reuse the first
        // ChangeEntry and only add the device.
        lock (m_configsLock)
        {
            m_configsToProcess
                .GetOrAdd(config.ConfigId, _ => new ConfigInfo { ChangeEntry = config })
                .Devices.Add(deviceId);
        }
    }

    private void dispatchTimerCallback(object? _)
    {
        // An exception escaping Process or DispatchMessage surfaces on the timer thread, and the
        // swapped-out batch is not requeued.
        var configs = getFoundConfigs();
        if (configs.Any())
        {
            Process(configs);
        }
    }

    /// <summary>
    /// Takes the configs and sets them to device IDs then sends the messages to the handler.
    /// </summary>
    /// <param name="configs"></param>
    public void Process(IEnumerable<ConfigInfo> configs)
    {
        var homeLocationDevices = new HashSet<string>();
        var deviceIds = new HashSet<string>();
        foreach (var configInfo in configs)
        {
            // Configs with no devices contribute nothing and are skipped.
            if (configInfo.Devices.Count == 0)
            {
                continue;
            }

            var homeLoc = false;

            // A device is marked for home location if any element of an array payload has homeLoc
            // set to JSON true; a non-array payload or other value types leave it unmarked.
            if ((configInfo.ChangeEntry.Payload is JsonDocument doc)
                && (doc.RootElement.ValueKind == JsonValueKind.Array)
                && doc.RootElement.EnumerateArray().Any(e => e.TryGetProperty("homeLoc", out var isEnabled)
                                                             && (isEnabled.ValueKind == JsonValueKind.True)))
            {
                homeLoc = true;
            }

            // Sets deduplicate devices across configs, so each device appears once in the
            // FindStart request.
            deviceIds.UnionWith(configInfo.Devices);
            if (homeLoc)
            {
                homeLocationDevices.UnionWith(configInfo.Devices);
            }
        }

        var request = new DeviceDispatchFindStartRequest
        {
            DeviceIds = deviceIds.ToArray(),
            DeviceIdsWithHomeLocation = homeLocationDevices,
        };
        DispatchMessage("FindStart", request);
    }

    /// <summary>
    /// Dispatch a message to all specified devices
    /// </summary>
    /// <param name="messageType">Message Type for the FindDevice Message</param>
    /// <param name="request">The request containing devices and type of message</param>
    internal void DispatchMessage(string messageType, DeviceDispatchRequest request)
    {
        if (!m_messageTypeToDispatcher.TryGetValue(messageType, out var processor))
        {
            throw new InvalidOperationException("Unknown message type " + messageType);
        }

        // The dispatch task is not awaited; the timer tick does not wait for devices to be sent
        // to.
        _ = processor.DispatchMessage(request);
    }

    private List<ConfigInfo> getFoundConfigs()
    {
        if (m_configsToProcess.IsEmpty)
        {
            return new List<ConfigInfo>();
        }

        var configsToProcess = new ConcurrentDictionary<Guid, ConfigInfo>();
        // Exchange hands the old dictionary to this call while new updates go into the fresh one,
        // so no change is lost between reading and clearing.
        ConcurrentDictionary<Guid, ConfigInfo> foundConfigs;
        lock (m_configsLock)
        {
            foundConfigs = Interlocked.Exchange(ref m_configsToProcess, configsToProcess);
        }
        return foundConfigs.Values.ToList();
    }
}
