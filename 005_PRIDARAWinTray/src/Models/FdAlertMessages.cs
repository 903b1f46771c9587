/*
 * Maps find-device notification types to resource key strings for an alert's body and its title.
 * Both methods use the same four cases, and any other type falls back to the at-risk key, so a
 * caller always gets a key to look up.
 */
namespace PRIDARA.WinTray.Models;

public class FdAlertMessages
{
    /// <summary>
    /// These values are resource keys, not display text; Toaster.GetLocalizedString turns such a
    /// key into localized text and returns the key itself when no resource matches.
    /// </summary>
    public const string AT_RISK = "fd_at_risk";
    public const string AT_LOST = "fd_at_lost";
    public const string BATTERY_LOW = "fd_battery_low";
    public const string OUT_OF_HOME = "fd_out_of_home";
    
    public const string AT_RISK_TITLE = "fd_at_risk_title";
    public const string AT_LOST_TITLE = "fd_at_lost_title";
    public const string BATTERY_LOW_TITLE = "fd_battery_low_title";
    public const string OUT_OF_HOME_TITLE = "fd_out_of_home_title";

    public static string GetAlertMessage(FdNotifyMsgType type)
    {
        return type switch
        {
            FdNotifyMsgType.DEVICE_AT_RISK => AT_RISK,
            FdNotifyMsgType.DEVICE_AT_LOST => AT_LOST,
            FdNotifyMsgType.BATTERY_LOW => BATTERY_LOW,
            FdNotifyMsgType.OUT_OF_HOME => OUT_OF_HOME,
            _ => AT_RISK
        };
    }

    public static string GetAlertTitles(FdNotifyMsgType type)
    {
        return type switch
        {
            FdNotifyMsgType.DEVICE_AT_RISK => AT_RISK_TITLE,
            FdNotifyMsgType.DEVICE_AT_LOST => AT_LOST_TITLE,
            FdNotifyMsgType.BATTERY_LOW => BATTERY_LOW_TITLE,
            FdNotifyMsgType.OUT_OF_HOME => OUT_OF_HOME_TITLE,
            _ => AT_RISK_TITLE
        };
    }
}
