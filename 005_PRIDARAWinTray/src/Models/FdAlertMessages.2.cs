/*
 * Maps a notification type to a pair of "fd_..." string identifiers, one for the alert body and
 * one for its title. The two static methods switch over the same four FdNotifyMsgType cases and
 * fall back to the at-risk identifier for anything else, so the two switches must be kept parallel
 * when a type is added.
 */
namespace PRIDARA.WinTray.Models
{
    public class FdAlertMessages
    {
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
            string alertType;

            switch (type)
            {
                case FdNotifyMsgType.DEVICE_AT_RISK:
                    alertType = AT_RISK;
                    break;
                case FdNotifyMsgType.DEVICE_AT_LOST:
                    alertType = AT_LOST;
                    break;
                case FdNotifyMsgType.BATTERY_LOW:
                    alertType = BATTERY_LOW;
                    break;
                case FdNotifyMsgType.OUT_OF_HOME:
                    alertType = OUT_OF_HOME;
                    break;
                // Any other enum value, including integers cast to FdNotifyMsgType that match no
                // defined member, falls back to the at-risk message instead of throwing.
                default:
                    alertType = AT_RISK;
                    break;
            }

            return alertType;
        }

        public static string GetAlertTitles(FdNotifyMsgType type)
        {
            string titleType;

            switch (type)
            {
                case FdNotifyMsgType.DEVICE_AT_RISK:
                    titleType = AT_RISK_TITLE;
                    break;
                case FdNotifyMsgType.DEVICE_AT_LOST:
                    titleType = AT_LOST_TITLE;
                    break;
                case FdNotifyMsgType.BATTERY_LOW:
                    titleType = BATTERY_LOW_TITLE;
                    break;
                case FdNotifyMsgType.OUT_OF_HOME:
                    titleType = OUT_OF_HOME_TITLE;
                    break;
                // Same fallback as the message switch, so an unmatched type still yields a title
                // that pairs with its at-risk message.
                default:
                    titleType = AT_RISK_TITLE;
                    break;
            }

            return titleType;
        }
    }
}
