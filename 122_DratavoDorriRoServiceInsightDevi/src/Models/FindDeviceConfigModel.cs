namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Find device configuration loaded from MC datasource Profile's CustomProperties
/// </summary> 
public record FindDeviceConfigModel
{
    /// <summary>
    /// State of device as evaluated by the trigger profile
    /// </summary>
    public required RiskType RiskType { get; init; }

    /// <summary>
    /// Email Frequency Id to be used by MC device event handler
    /// </summary>
    public required int EmailFrequencyId { get; init; }

    /// <summary>
    /// Email Frequency to send an email when profile's device is at risk
    /// </summary>
    public required int EmailFrequency { get; init; }

    /// <summary>
    /// Send email when a device enters "At Risk" state on the Trigger Profile (landanix_profile_analysisprofile)
    /// </summary>
    public required bool AtRiskOnEnterTrigger { get; init; }

    /// <summary>
    /// Send email when an "At Risk" device exits that state on the Trigger Profile (landanix_profile_analysisprofile)
    /// </summary>
    public required bool AtRiskOnExitTrigger { get; init; }

    /// <summary>
    /// Send email when a device enters "Lost" state on the Trigger Profile (landanix_profile_analysisprofile)
    /// </summary>
    public required bool LostOnEnterTrigger { get; init; }

    /// <summary>
    /// Send email when a "Lost" device exits that state on the Trigger Profile (landanix_profile_analysisProfile)
    /// </summary>
    public required bool LostOnExitTrigger { get; init; }

    /// <summary>
    /// Email recipients and subject info to send emails about "At Risk" devices
    /// </summary>
    public required EmailConfig EmailConfig { get; init; }

    /// <summary>
    /// Id of profile for this email configuration
    /// </summary>
    public int ProfileId { get; set; }

    /// <summary>
    /// Name of profile for this email configuration
    /// </summary>
    public string ProfileName { get; set; }

    /// <summary>
    /// Last time an email was sent for profile and risk type, stored and persisted on MC (""), so that
    /// the background email service knows which devices to send an email for. May be null if 
    /// no emails have been sent for profile.
    /// </summary>
    public DateTime? LastSent { get; set; }
}
