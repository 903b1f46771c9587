/*
 * Builds a list of analysis profiles from two option sources and writes it as one IPC message to
 * the connection. Configured profiles come first, then VPN entries.
 */
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using MediatR;
using Microsoft.Extensions.Options;
using Application.Core.Options.ServerConfigs;
using Domain.Enums;

namespace Application.Core.PridaraBus;

/// <summary>
/// Command to request the analysis profile
/// </summary>
public record SendAnalysisProfileCommand() : IRequest;

/// <summary>
/// Handler for SendAnalysisProfileCommand.
/// </summary>
internal class SendAnalysisProfileCommandHandler : IRequestHandler<SendAnalysisProfileCommand>
{
    private readonly IPridaraConnection                     _pipe;
    private readonly IOptionsMonitor<ProfOiConfig>      _profile;
    private readonly IOptionsMonitor<VpnConfig>    _vpnProfile;

    public SendAnalysisProfileCommandHandler(IPridaraConnection pipe, IOptionsMonitor<ProfOiConfig> profile, IOptionsMonitor<VpnConfig> vpnProfile)
    {
        _pipe       = pipe;
        _profile    = profile;
        _vpnProfile = vpnProfile;
    }

    /// <summary>
    /// Sends the current analysis profile.
    /// </summary>
    public async Task Handle(SendAnalysisProfileCommand request, CancellationToken cancellationToken)
    {
        List<AnalysisProfileMessage> list = [];

        // CurrentValue is read on each call, so reloaded options take effect on the next send.
        foreach (Profile p in _profile.CurrentValue.Profiles)
        {
            list.Add(new AnalysisProfileMessage
            {
                Name       = p.ProfileName,
                CookerFlags = p.CookerFlag
            });
        }
        
        // Each VPN entry carries no flags of its own, so it is always tagged with CookerFlags.VPN.
        foreach (VpnConfigData p in _vpnProfile.CurrentValue.VpnConfigData)
        {
            list.Add(new AnalysisProfileMessage
            {
                Name       = p.Name,
                CookerFlags = CookerFlags.VPN
            });
        }

        // Even with both option lists empty, a message with an empty list is still sent.
        IpcMessage message = new()
        {
            Kind = "analysis_profile_msg",
            Data = list
        };

        await _pipe.Write(message, cancellationToken);
    }
}

/// <summary>
/// One entry in the message payload: a display name and its flags.
/// </summary>
internal class AnalysisProfileMessage
{
    public required string       Name        { get; set; }
    public required CookerFlags CookerFlags { get; set; }
}
