/*
 * Keeps an in-memory snapshot of device configurations from the repository and reconciles each
 * device's installed config ids with the ids the database assigns to it. Two paths use it.
 * Incoming config sync messages are answered with computed add and remove changes. A background
 * loop wakes every configured period, reloads when triggered or when the database map changed, and
 * pushes sync messages to devices that differ. Both paths diff through GetConfigChanges and pass
 * added configs to post processors keyed by config type, while ids assigned but absent from the
 * snapshot are held as pending so syncs skip them instead of reloading.
 */
namespace Ida.Server.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Threading;
    using log4net;
    using Microsoft.Extensions.Configuration;
    using Dratavo.Comm.Protocol;
    using Dratavo.MobiControl.DeploymentServer;
    using Ida.Server.Common;
    using Ida.Server.McMessages;
    using Ida.Server.Common.Models;
    using Dratavo.Comm;
    using Dratavo.MobiControl.DataTypes;
    using Landanix.Contracts;
    using DeviceContext = Ida.Server.DeviceContext;

    internal sealed class DeviceConfigurationService : IDeviceConfigurationService
    {
        /// <summary>
        /// The loop uses round &lt;= this value, so up to three check-and-backfill passes run
        /// before the final comparison.
        /// </summary>
        private const int MaxBackfillRounds = 2;
        /// <summary>
        /// Guards _configsUpdateTask so concurrent backfills start at most one reload and share it.
        /// </summary>
        private readonly object _syncPollerLock = new();
        /// <summary>
        /// Pending config ids assigned to devices that still have no config detail available.
        /// Thread safe since ConcurrentDictionary may be written without the poller lock.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, byte> _configsPending = new();
        /// <summary>
        /// The reload in flight, or the last one started by EnsureConfigsUpdateTask.
        /// </summary>
        private Task _configsUpdateTask;

        /// <summary>
        /// Replaced whole by UpdateConfigs and never changed in place; volatile so other threads
        /// see the newest reference.
        /// </summary>
        internal volatile IReadOnlyDictionary<Guid, DeviceConfig> Configs;
        private readonly IDeviceConfigurationRepository _repository;
        private readonly Dictionary<string, IPostProcessor> _postProcessors;
        /// <summary>
        /// Raised by QueueConfigurationUpdate; when it differs from _configQueueRequestCount the
        /// updater owes a pass.
        /// </summary>
        private int _configQueueTriggerCount;
        /// <summary>
        /// Set by the updater to the trigger count it read at the start of a completed pass.
        /// </summary>
        private int _configQueueRequestCount;
        /// <summary>
        /// The repository's device map timestamp seen at the last completed pass.
        /// </summary>
        private DateTime _lastConfigUpdateTime;
        private byte _landanixInstanceId;
        private TimeSpan _configUpdatePeriod;
        private IDeviceContextManager _devContextManager;

        public DeviceConfigurationService(
            IDeviceConfigurationRepository deviceConfigurationRepository,
            IConfigurationService configService,
            IDeviceContextManager devContextManager,
            IEnumerable<IPostProcessor> postProcessors)
        {
            _repository = deviceConfigurationRepository;
            _devContextManager = devContextManager;
            var config = configService.Get().AppConfiguration;
            // byte.Parse throws if the setting is missing or outside 0..255, so construction
            // fails.
            _landanixInstanceId = byte.Parse(config["landanix_instance_id"]);
            _configUpdatePeriod = TimeSpan.Parse(config.GetSection("agent_server")["device_config_update_check_period"]);
            Configs = new Dictionary<Guid, DeviceConfig>();
            // ToDictionary throws if two post processors report the same ConfigType.
            _postProcessors = postProcessors.ToDictionary(p => p.ConfigType);
            DeviceMuxMsg.RegisterProcessor(DeviceMessageSubtypeCode.ConfigSyncMsg, ProcessConfigSyncMessage);
            // Fire-and-forget: the loop never ends and catches its own exceptions.
            _ = RunConfigsForDeviceUpdater();
        }

        public async Task ProcessConfigSyncMessage(DeviceMuxMsg muxMsg, ICommConnection connection)
        {
            var msg = ConfigSyncMessage.Deserialize(muxMsg.Payload);

            var context = _devContextManager.GetContext(connection);
            // This check sits outside the try below, so an unknown or mismatched device surfaces
            // to the caller instead of being logged.
            if (context == null || !msg.DeviceId.Equals(context.DeviceId, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"{connection}: Unknown device {msg.DeviceId} from AgentConfigMcMsg");
            }

            // A response carries the ids the device reports as installed; they are stored and no
            // reply is sent.
            if (muxMsg.IsResponse)
            {
                context.DeviceConfigurationIds.Value = msg.ConfigIds;
                return;
            }
            try
            {
                if (!context.IsSynced && context.IsValidated)
                {
                    await _devContextManager.RegisterDevice(context).ConfigureTaskScheduler();
                }
                var batteryStatuses = await _repository.GetBatteryDecomissionStatus(msg.BatteryIds).ConfigureTaskScheduler();
                List<ConfigChangeEntry> configChanges = await GetConfigurationCompare(context, msg, batteryStatuses).ConfigureTaskScheduler();
                msg.ApplyChanges(configChanges, batteryStatuses);
                // A reply is sent even with no changes, carrying any battery status updates.
                connection.SendReply(muxMsg.CreateReply(muxMsg.Id, msg));

                if (configChanges.Count == 0)
                {
                    return;
                }

                foreach (ConfigChangeEntry change in configChanges.Where(change => change.Action == "add"))
                {
                    if (_postProcessors.TryGetValue(change.ConfigType, out IPostProcessor postProcessor))
                    {
                        postProcessor.UpdatedConfig(context.DeviceId, change);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error($"{connection}: Failed to process config sync for device [{context.DeviceId}]", ex);
            }
        }

        /// <summary>
        /// Example: device assigned A and B, snapshot holds A, B not pending. Round 0 finds B
        /// missing and backfills. If the reload brings B, round 1 finds nothing missing and returns
        /// changes that include adding B. If not, B is marked pending, so round 1 again finds
        /// nothing missing and returns changes without B.
        /// </summary>
        private async Task<List<ConfigChangeEntry>> GetConfigurationCompare(
            DeviceContext context,
            ConfigSyncMessage msg,
            IReadOnlyDictionary<string, BatteryDecommissionStatus> batteryStatuses)
        {
            var backfilledConfigIds = new HashSet<Guid>();

            for (int round = 0; round <= MaxBackfillRounds; round++)
            {
                List<Guid> missingIds = null;
                // SyncRoot also guards the same id lists in ProcessDeviceConfigs.
                lock (context.SyncRoot)
                {
                    // Copied under the lock so the loop and the diff see one consistent list.
                    var dbConfigIds = context.ConfigurationIds.ToList();

                    foreach (var id in dbConfigIds)
                    {
                        if (!Configs.ContainsKey(id) && !_configsPending.ContainsKey(id))
                        {
                            (missingIds ??= new List<Guid>()).Add(id);
                        }
                    }

                    if (missingIds == null)
                    {
                        var configChanges = GetConfigChanges(msg.ConfigIds, dbConfigIds, context.AgentBuild);
                        // Sync database configs to device configs in order to skip it in next GetDeviceConfigIds
                        if (configChanges.Count == 0 && !msg.HasBatteryStatusChanged(batteryStatuses))
                        {
                            // With nothing to add or remove and no battery change, the device is
                            // recorded as holding the loaded part of the database set, so the next
                            // poll finds no difference for it until a pending config loads.
                            context.DeviceConfigurationIds.Value = dbConfigIds.Where(Configs.ContainsKey).ToList();
                        }

                        return configChanges;
                    }
                }

                // Every missing id was already tried, so another reload would not help.
                if (missingIds.All(backfilledConfigIds.Contains))
                {
                    break;
                }

                backfilledConfigIds.UnionWith(missingIds);
                // Awaited outside the lock, since C# forbids await inside a lock statement.
                await BackfillMissingConfigs(missingIds).ConfigureTaskScheduler();
            }

            // Ids still missing yield no add entry, because GetConfigChanges skips ids absent from
            // Configs.
            lock (context.SyncRoot)
            {
                var dbConfigIds = context.ConfigurationIds.ToList();
                return GetConfigChanges(msg.ConfigIds, dbConfigIds, context.AgentBuild);
            }
        }

        private async Task BackfillMissingConfigs(IReadOnlyList<Guid> missingIds)
        {
            // Another thread may have reloaded or marked these ids meanwhile.
            if (missingIds.All(id => Configs.ContainsKey(id) || _configsPending.ContainsKey(id)))
            {
                return;
            }

            await EnsureConfigsUpdateTask().ConfigureTaskScheduler();

            // TryAdd succeeds for only one caller per id, so the warning is logged once while the
            // id stays pending.
            foreach (var id in missingIds.Where(id => !Configs.ContainsKey(id) && _configsPending.TryAdd(id, 0)))
            {
                Log.Warning($"[CFG] Config [{id}] is assigned to a device but was not returned by landanix_GetConfigs; it will be skipped until it reappears.");
            }
        }

        private Task EnsureConfigsUpdateTask()
        {
            lock (_syncPollerLock)
            {
                // A faulted task counts as completed, so a failed reload is retried on the next
                // call.
                if (_configsUpdateTask == null || _configsUpdateTask.IsCompleted)
                {
                    _configsUpdateTask = UpdateConfigs();
                }
                return _configsUpdateTask;
            }
        }

        /// <summary>
        /// Returns true only once a pass that began after this call's increment has finished;
        /// polling every 100 ms for 300 tries gives up after about 30 seconds, and a pass can only
        /// start when the updater wakes after its period.
        /// </summary>
        public async Task<bool> QueueConfigurationUpdate(bool waitForUpdate)
        {
            var myCount = Interlocked.Increment(ref _configQueueTriggerCount);
            if (!waitForUpdate)
            {
                return false;
            }

            for (int i = 0; i < 300; i++)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100));

                if (_configQueueRequestCount >= myCount)
                {
                    return true;
                }
            }
            return false;
        }

        private async Task RunConfigsForDeviceUpdater()
        {
            while (true)
            {
                try
                {
                    await Task.Delay(_configUpdatePeriod);

                    var configMap = new Dictionary<Guid, ConfigInfo>();
                    // Read before the work, so increments arriving mid-pass leave the counts
                    // unequal and force another pass.
                    var configQueueTriggerCount = _configQueueTriggerCount;
                    var lastUpdateTime = await _repository.GetDeviceMapLastUpdateTime();
                    if (configQueueTriggerCount != _configQueueRequestCount || lastUpdateTime != _lastConfigUpdateTime)
                    {
                        // Configs load first so adds for newly assigned ids find their payload;
                        // the assignment load then clears pending ids no longer assigned.
                        await UpdateConfigs();

                        await UpdateConfigIdsForDevice();

                        foreach (var device in DeviceContextManager.GetAllDevicesContexts())
                        {
                            // Per-device try, so one failing device does not stop the rest.
                            try
                            {
                                ProcessDeviceConfigs(device, ref configMap);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"An error has occured while updating device [{device.DeviceId}] configs: {ex.Message} \n {ex.StackTrace}");
                            }
                        }

                        // Advanced only after every device was processed, which releases waiters
                        // in QueueConfigurationUpdate after the messages go out.
                        Interlocked.Exchange(ref _configQueueRequestCount, configQueueTriggerCount);
                        _lastConfigUpdateTime = lastUpdateTime;

                        PostProcessor(configMap);
                        configMap = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning($"An error has occured while updaing devices' configs, retrying. {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Diffs installed against assigned ids under the device lock, sends a sync message built
        /// from the installed ids plus the changes, and adds each added config to configMap.
        /// Example: D1 and D2 both need X, giving one ConfigInfo for X with Devices [D1, D2] and
        /// the ChangeEntry from D1.
        /// </summary>
        internal void ProcessDeviceConfigs(DeviceContext context, ref Dictionary<Guid, ConfigInfo> configMap)
        {
            lock (context.SyncRoot)
            {
                Log.Debug("[CFG] Device configs [" + context.DeviceId + "]: " + string.Join(',', context.DeviceConfigurationIds));
                Log.Debug("[CFG] DB configs [" + context.DeviceId + "]: " + string.Join(',', context.ConfigurationIds));
                var configChanges = GetConfigChanges(context.DeviceConfigurationIds, context.ConfigurationIds, context.AgentBuild);

                if (configChanges.Count == 0)
                {
                    Log.Debug($"[CFG] Device [{context.DeviceId}] doesn't have any config changes");
                    return;
                }

                foreach (var change in configChanges)
                {
                    Log.Debug($"[CFG] Device [{context.DeviceId}] change {change.Action}({change.ConfigId})");
                }

                var message = new ConfigSyncMessage(context.DeviceId, context.DeviceConfigurationIds);
                message.ApplyChanges(configChanges);

                context.Connection.Send(DeviceMuxMsg.CreateConfigSyncMsg(message));

                foreach (var change in configChanges.Where(change => change.Action == "add"))
                {
                    if (!configMap.TryGetValue(change.ConfigId, out var configInfo))
                    {
                        configInfo = new ConfigInfo { ChangeEntry = change };
                        configMap[change.ConfigId] = configInfo;
                    }

                    configInfo.Devices.Add(context.DeviceId);
                }
            }
        }

        internal void PostProcessor(Dictionary<Guid, ConfigInfo> configMap)
        {
            // Groups the collected infos by config type so each processor gets all of its type in
            // one call; types without a processor are ignored.
            foreach (var config in configMap.ToLookup(kvp => kvp.Value.ChangeEntry.ConfigType, kvp => kvp.Value))
            {
                if (_postProcessors.TryGetValue(config.Key, out IPostProcessor processor))
                {
                    processor.Process(config);
                }
            }
        }

        /// <summary>
        /// Example: device {A, B}, database {B, C}. A is not assigned, so remove A; B matches and
        /// leaves the set; C remains and becomes add C if present in Configs. Duplicate database
        /// ids collapse in the set.
        /// </summary>
        public List<ConfigChangeEntry> GetConfigChanges(IEnumerable<Guid> deviceConfigIds, IEnumerable<Guid> dbConfigIds, int agentVersion)
        {
            var configChanges = new List<ConfigChangeEntry>();
            var dbConfigIdSet = new HashSet<Guid>(dbConfigIds);

            // An empty list means callers send no change for these builds.
            if (agentVersion < 260_000_000)
            {
                // Skip further processing since the device doesn't support config sync
                return configChanges;
            }
            foreach (var configId in deviceConfigIds)
            {
                if (dbConfigIdSet.Contains(configId))
                {
                    dbConfigIdSet.Remove(configId);
                }
                else
                {
                    configChanges.Add(ConfigChangeEntry.Remove(configId));
                }
            }

            foreach (var configId in dbConfigIdSet)
            {
                if (Configs.TryGetValue(configId, out DeviceConfig deviceConfig))
                {
                    configChanges.Add(ConfigChangeEntry.Add(configId, deviceConfig.ConfigType, deviceConfig.Payload));
                }
            }
            return configChanges;
        }

        public async Task Init()
        {
            // Loads the snapshot once before the first periodic pass.
            await UpdateConfigs();
        }

        private async Task UpdateConfigs()
        {
            // Built apart and swapped in one assignment, so readers never see a partial snapshot
            // and a failed load leaves the old one; for duplicate ids the last row wins.
            var configs = new Dictionary<Guid, DeviceConfig>();
            var configsEnumerable = _repository.GetConfigs();
            await foreach (DeviceConfig config in configsEnumerable)
            {
                configs[config.Id] = config;
                // Config is available again, no longer pending
                _configsPending.TryRemove(config.Id, out _);
            }

            Configs = configs;
        }

        private async Task UpdateConfigIdsForDevice()
        {
            // Assigned ids are collected only when something is pending.
            var assignedConfigIds = _configsPending.IsEmpty ? null : new HashSet<Guid>();
            var deviceConfigsEnumerable = _repository.GetDeviceConfigMap(_landanixInstanceId);
            await foreach (var mcDeviceIdConfigIds in deviceConfigsEnumerable)
            {
                var device = DeviceContextManager.FromDeviceId(mcDeviceIdConfigIds.MCDeviceId);
                // Devices without a context are skipped.
                if (device != null)
                {
                    device.ConfigurationIds.Value = mcDeviceIdConfigIds.DbConfigIds;
                }

                if (assignedConfigIds != null)
                {
                    foreach (var id in mcDeviceIdConfigIds.DbConfigIds)
                    {
                        assignedConfigIds.Add(id);
                    }
                }
            }

            if (assignedConfigIds != null)
            {
                // Dropping ids no longer assigned means a later reassignment is backfilled again
                // rather than silently skipped.
                foreach (var id in _configsPending.Keys.Where(id => !assignedConfigIds.Contains(id)))
                {
                    _configsPending.TryRemove(id, out _);
                }
            }
        }
    }
}
