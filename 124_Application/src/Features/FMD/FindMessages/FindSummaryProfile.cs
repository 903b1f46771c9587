/*
 * Holds a tracking profile: a track name, a home-location array, and timer, threshold and message
 * settings that each start with a default.
 */
namespace Application.Features.FMD.FindMessages;

public record FindSummaryProfile
{
    /// <summary>
    /// Calling this with no argument gives Track the value "LiteTrack".
    /// </summary>
    public FindSummaryProfile(string track = "LiteTrack")
    {
        Track = track;
    }

    public string Track { get; set; }
    /// <summary>
    /// A four-level jagged array that starts empty rather than null, so reading it needs no null
    /// check.
    /// </summary>
    public double[][][][] HomeLocation { get; set; } = Array.Empty<double[][][]>();
    
    public int DefaultTimer { get; set; } = 30;
    public int SendTimeGap { get; set; } = 25;
    public int LowSendTimeGap { get; set; } = 20;
    public int LocationSc { get; set; } = 10;
    public int LocationFrequency { get; set; } = 15;
    public int LowLocationSc { get; set; } = 7;
    public int LowLocationFrequency { get; set; } = 5;
    public int BatteryLevelLow { get; set; } = 10;
    /// <summary>
    /// Defaults to false because it has no initializer.
    /// </summary>
    public bool CheckHomeLocation { get; set; }
    public int AtRiskOutOfContact { get; set; } = 1440;
    public int AtRiskDisconnectionConfig { get; set; } = 100;
    public int LostOutOfContact { get; set; } = 4320;
    public int LostDisconnectionConfig { get; set; } = 100;
    public int BatteryMsgConfig { get; set; } = 100;
    public int HomeMsgConfig { get; set; } = 100;
}
