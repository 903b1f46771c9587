/*
 * Builds a diagnostics snapshot of the device and agent and writes it to the Pridara connection as
 * one IpcMessage of kind "diagnostics_report". Data comes from a MediatR query and command, the
 * system-details and smart-battery APIs, the options monitors read through CurrentValue at call
 * time, the key-value store holding collection and cook timestamps, and the comm manager's
 * connection flags. Every step is awaited in sequence, and the single Write comes last. Because
 * nothing is caught, an exception from any source stops the report from being sent.
 */
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.MobiControl;
using Application.Core.Options.ServerConfigs;
using Application.Core.XacBus;
using Application.Features.OI.Cook.Services;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Domain.ValueObjects;
using MediatR;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core.PridaraBus;
using Application.Features.OI.Collection.Services;
using Domain.Enums;
using Application.Core.PridaraBus.Models;

namespace Application.Core.PridaraBus
{
    internal class SendDiagnosticsDetailsCommandHandler(
        IPridaraConnection pipe,
        ISender sender,
        IExternalApi<BatteryInfo> batteryApi,
        IOptionsMonitor<ProfOiConfig> profile,
        IOptionsMonitor<CookConfig> cookCfg,
        IOptionsMonitor<WatchlistConfig> watchlistCfg,
        IKeyValueStore keyValueStore,
        ICommManagerService commManagerService,
        CollectionService collectionService,
        CookerService cookerService,
        EvaluatorFactory evaluatorFactory,
        IExternalApi<SmartBatteryInfo> smartBatteryApi,
        ISystemDetailsApi systemDetails,
        MellerexStatusHandler mellerexStatusHandler) : IRequestHandler<SendDiagnosticsDetailsCommand>
    {
        /// <summary>
        /// Each primary-constructor parameter is kept in a readonly field, and Handle reads only
        /// these fields.
        /// </summary>
        private readonly ISender _sender = sender;
        private readonly IPridaraConnection _pipe = pipe;
        private readonly IExternalApi<BatteryInfo> _batteryApi = batteryApi;
        private readonly IOptionsMonitor<ProfOiConfig> _profile = profile;
        private readonly IOptionsMonitor<CookConfig> _cookCfg = cookCfg;
        private readonly IOptionsMonitor<WatchlistConfig> _watchListCfg = watchlistCfg;
        private readonly IKeyValueStore _keyValueStore = keyValueStore;
        private readonly ICommManagerService _commManagerService = commManagerService;
        private readonly CollectionService _collectionService = collectionService;
        private readonly CookerService _cookerService = cookerService;
        private readonly EvaluatorFactory _evaluatorFactory = evaluatorFactory;
        private readonly IExternalApi<SmartBatteryInfo> _smartBatteryApi = smartBatteryApi;
        private readonly ISystemDetailsApi _systemDetails = systemDetails;
        private readonly MellerexStatusHandler _mellerexStatusHandler = mellerexStatusHandler;

        public async Task Handle(SendDiagnosticsDetailsCommand request, CancellationToken token)
        {
            // The MobiControl config supplies the device id and name here, and later the server
            // list used in ConfigInformation.
            var mobiControlConfig = await _sender.Send(new GetMobiControlConfigQuery(), token);
            var deviceInfo = await _systemDetails.GetSystemDetails();
            await _batteryApi.Fetch().ToListAsync(token);
            var smartBatteryInformation = await _smartBatteryApi.Fetch().ToListAsync(token);

            // BatteryCapacity divides BatterySize by 1000 only when it is positive; for example
            // 3000 becomes 3, while zero or a negative size reports 0.
            var api = new DeviceReport
            {
                DeviceId = mobiControlConfig.DeviceId,
                DeviceName = mobiControlConfig.DeviceName,
                DeviceModel = deviceInfo.Model,
                DeviceManufacturer = deviceInfo.Manufacturer,
                BatteryCapacity = deviceInfo.BatterySize > 0 ? (deviceInfo.BatterySize/1000): 0,
                DeviceOs = Environment.OSVersion.VersionString,
                AgentVersion = AgentHelper.GetDorriRoVersionString(),
                ConnectionStatus = _commManagerService.IsConnected,
                AuthenticationStatus = _commManagerService.IsAuthenticated,
                DatabaseSize = AgentHelper.GetDatabaseSize(),
            };

            // The cook status is read once because it serves two purposes: it decides whether the
            // last upload time is looked up, and it fills LastCookStatus.
            var lastCookStatus = await _keyValueStore.Get("cook_status", token);

            // Servers falls back to DeploymentServer when ServerAddresses is null or empty. A
            // missing timestamp key shows "Not Available", except CookFrom, which becomes an empty
            // string. LastUpload reports "Not Available" without reading the store unless a cook
            // status exists.
            var configInfo = new ConfigInformation()
            {
                ProfileName = _profile.CurrentValue.Composite.ProfileName,
                Servers = string.IsNullOrEmpty(mobiControlConfig.ServerAddresses)
                               ? mobiControlConfig.DeploymentServer
                               : mobiControlConfig.ServerAddresses,
                ConnectedTo = _commManagerService.CurrentlyConnectedTo,
                CollectorPeriod = _profile.CurrentValue.Composite.CollectionConfigs.CollectorPeriod,
                LastCollectionTime = await _keyValueStore.Get("last_collection_time", token) ?? "Not Available",
                NextCollectionTime = await _keyValueStore.Get("next_collection_time", token) ?? "Not Available",
                CookerPeriod = _cookCfg.CurrentValue.CookerPeriod,
                CookFrom = await _keyValueStore.Get("last_cook_time", token) ?? "",
                Delivery = _profile.CurrentValue.DeliverySource,
                LastUpload = lastCookStatus != null ? await _keyValueStore.Get("last_upload_time", token) ?? "Not Available" : "Not Available",
                NextUpload = await _keyValueStore.Get("next_cook_time", token) ?? "Not Available",
                DeliveryStartTime = _cookCfg.CurrentValue.RandomCookEarliestOffset,
                DeliveryWindowSize = _cookCfg.CurrentValue.RandomCookLatestOffset,
                AppStorageThreshold = _profile.CurrentValue.Composite.CollectionConfigs.AppStorageChange,
                LastCookStatus = lastCookStatus ?? "Cook is not initiated",
            };

            // Maps each watchlist profile name to the threshold strings of the topics that resolve
            // to a watchlist.
            var watchlistTopics = new Dictionary<string, List<string>>();
            var profiles = _watchListCfg.CurrentValue.Profiles;
            for (var i = 0; i < profiles.Length; i++)
            {
                var profile = profiles[i];
                // The list is created before any topic is checked, so a profile whose topics all
                // fail to resolve still appears with an empty list. If two profiles share a name,
                // the later one replaces the earlier entry.
                watchlistTopics[profile.Name] = [];
                var topics = profile.Topics;
                for (var j = 0; j < topics.Length; j++)
                {
                    var topic = topics[j];
                    Features.OI.Collection.Abstractions.IWatchlist? watchlist = _evaluatorFactory.GetWatchlist(new Features.LiveView.Contracts.Primitives.TopicId(topic.TopicId));
                    // Topics for which the factory returns no watchlist are skipped and add
                    // nothing to the profile's list.
                    if (watchlist == null)
                        continue;

                    // Start is given the topic's settings before WatchlistThresholdString is read,
                    // so the reported threshold reflects this topic.
                    await watchlist.Start(topic);
                    watchlistTopics[profile.Name].Add(watchlist.WatchlistThresholdString());
                }
            }

            var smartBatteryDetails = new Dictionary<string, SmartBattery>();
            // An empty fetch leaves the dictionary empty rather than null. Otherwise entries are
            // keyed "Battery0", "Battery1" and so on, in the order the API returned them.
            if ((smartBatteryInformation is not null) && (smartBatteryInformation.Count != 0))
            {
                for (int j = 0; j < smartBatteryInformation.Count; j++)
                {
                    // FirstUseDate is always set to an empty string. The other fields are copied
                    // from the fetched record at the same index.
                    smartBatteryDetails[$"Battery{j}"] = new SmartBattery
                    {
                        BatteryId = smartBatteryInformation[j].BatteryId,
                        Manufacturer = smartBatteryInformation[j].Manufacturer,
                        ManufacturerDate = smartBatteryInformation[j].ManufacturerDate,
                        FirstUseDate = string.Empty,
                        RatedCapacity = smartBatteryInformation[j].RatedCapacity,
                        PartNumber = smartBatteryInformation[j].PartNumber,
                    };
                }
            }

            var mellerexStatus = _mellerexStatusHandler.GetMellerexStatus();
            // Any status other than NotInstalled reports "installed", and only Running reports
            // "debug_connected". AuthState reuses the comm manager's authentication flag rather
            // than a Mellerex value.
            var mellerexDetails = new MellerexDetails
            {
                InstallState = mellerexStatus == MellerexStatus.NotInstalled ? "not_installed" : "installed",
                WebSocketState = mellerexStatus == MellerexStatus.Running ? "debug_connected" : "debug_disconnected",
                AuthState = _commManagerService.IsAuthenticated ? "debug_authorized" : "debug_unauthorized",
                ServiceBoundState = _mellerexStatusHandler.GetPipeConnectionStatus() ? "debug_true" : "debug_false",
            };

            // The log level is obtained through MediatR as a command, and its result is wrapped in
            // LogDetails.
            var logLevel = await _sender.Send(new GetLogLevelCommand(), token);
            var logDetails = new LogDetails
            {
                LogLevel = logLevel,
            };

            // Collectors are copied into a list and cookers into a collection expression, so the
            // report holds materialized values rather than lazy sequences.
            var msg = new IpcMessage
            {
                Kind = "diagnostics_report",
                Data = new DiagnosticsReport
                {
                    DeviceInfo = api,
                    ConfigInfo = configInfo,
                    ActiveCollectors = _collectionService.GetPeriodicCollectors().ToList(),
                    ActiveCookers = [.. _cookerService.GetActiveCookers().Select(x => x)],
                    ActiveWatchlists = watchlistTopics,
                    SmartBatteryReport = smartBatteryDetails,
                    MellerexDetails = mellerexDetails,
                    LogDetails = logDetails
                },
            };

            // The whole report goes out in one Write on the Pridara connection, and the
            // cancellation token is passed through.
            await _pipe.Write(msg, token);
        }
    }
}
