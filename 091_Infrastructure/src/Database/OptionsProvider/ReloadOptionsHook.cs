/*
 * Maps a configuration name to the singleton provider built with the same base name and reloads
 * it, then sends notifications through MediatR. Trigger matches the string against the switch
 * labels and calls Load on that provider. For "mellerex" and "profSQ" it also sends a follow-up
 * command once Load has returned. Every call, whether a case matched or not, ends by sending
 * PingPridaraUiCommand.
 */
using Application.Core.Comm.Abstractions;
using Application.Core.XacBus;
using Application.Core.PridaraBus;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Database.OptionsProvider;

public sealed class ReloadOptionsHook : IReloadOptionsHook
{
    private readonly ILogger<ReloadOptionsHook> _logger;
    private readonly ISender _sender;

    public ReloadOptionsHook(ILogger<ReloadOptionsHook> logger, ISender sender)
    {
        _logger = logger;
        _sender = sender;
    }

    /// <summary>
    /// Matching is exact and case-sensitive. A name with no case, or null, reloads nothing but
    /// still reaches the final ping.
    /// </summary>
    public async Task Trigger(string config)
    {
        _logger.LogDebug("Attempting to reload configuration: {Config}", config);

        switch (config)
        {
            // Load runs first, so the command is sent only after this provider has re-read its
            // records.
            case "mellerex":
                MellerexConfigProvider.Instance.Load();
                await _sender.Send(new SendMellerexConfigCommand());
                break;
            case "profSQ":
                MellerexQueueConfigProvider.Instance.Load();
                await _sender.Send(new SendSupportQueueCommand());
                break;
            case "profWL":
                WatchListConfigProvider.Instance.Load();
                break;
            case "profOI":
                ProfileConfigProvider.Instance.Load();
                break;
            case "cookCfg":
                CookConfigProvider.Instance.Load();
                break;
            case "appList":
                AppWhitelistConfigProvider.Instance.Load();
                break;
            case "profVPN":
                VpnConfigProvider.Instance.Load();
                break;
            case "sysLVCfg":
                SystemLiveViewConfigProvider.Instance.Load();
                break;
            case "usrLVCfg":
                UserLiveViewConfigProvider.Instance.Load();
                break;
            case "fdCfg":
                FindConfigProvider.Instance.Load();
                break;
            case "profFD":
                FindProfileProvider.Instance.Load();
                break;
            case "profSB":
                SmartBatteryConfigProvider.Instance.Load();
                break;
            case "profAP":
                AgentLoginConfigProvider.Instance.Load();
                break;
            case "shrTopic":
                SharedTopicConfigProvider.Instance.Load();
                break;

        }

        // Sent after the switch for every input, including names that matched no case.
        await _sender.Send(new PingPridaraUiCommand());
    }
}
