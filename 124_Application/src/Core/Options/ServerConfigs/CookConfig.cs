using Microsoft.Extensions.Configuration;

namespace Application.Core.Options.ServerConfigs;

/// <summary>
/// Bound from the "cookCfg" section; property names differ from their configuration keys, so rename
/// keys only through the attributes.
/// </summary>
public record CookConfig
{
    /// <summary>
    /// Configuration Root key for subsection
    /// </summary>
    public const string NAME = "cookCfg";

    /// <summary>
    /// How often should cook and send messages request to other sever
    /// </summary>
    [ConfigurationKeyName("cookedMsgSendPeriod")]
    public int CookedMsgSendPeriod { get; set; }

    /// <summary>
    /// Miltiple of CookedMsgSendPeriod after which we will send message 
    /// </summary>
    [ConfigurationKeyName("cookersPeriod")]
    public int CookerPeriod { get; set; } = 180;

    /// <summary>
    /// Should not be equal or grater than CookedMsgSendPeriod
    /// </summary>
    [ConfigurationKeyName("cookedMsgSendTime")]
    public TimeSpan CookedMsgSendTime { get; set; } = TimeSpan.Zero;
    
    /// <summary>
    /// Gets the unlisted period in hours.
    /// </summary>
    [ConfigurationKeyName("unListedPeriod")]
    public int UnlistedPeriodHours { get; set; } = 168;

    /// <summary>
    /// Gets the earliest random cook value
    /// </summary>
    public long RandomCookEarliestOffset
    {
        // Minutes of the send time folded into one cooker period; with the default 180, a send
        // time of 05:00 (300 minutes) gives 120. A CookerPeriod of zero makes this throw
        // DivideByZeroException.
        get { return ((int)CookedMsgSendTime.TotalMinutes) % CookerPeriod; }
    }
    
    /// <summary>
    /// Gets the latest random cook value
    /// </summary>
    public long RandomCookLatestOffset
    {
        // Upper bound equals the raw send period, so earliest and latest are only ordered when the
        // folded send time is below it.
        get { return CookedMsgSendPeriod; }
    }
}
