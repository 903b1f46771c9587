using Dratavo.DorriRo.Service.Contracts.Activity;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Models
{
    /// <summary>
    /// The activity type names the activity JSON and the messages use, by stored type id.
    /// </summary>
    internal static class ActivityTypeIds
    {
        public static string GetActivityTypeName(int activityTypeId) => (ActivityType)activityTypeId switch
        {
            ActivityType.Note => "note",
            ActivityType.Attachment => "attachment",
            ActivityType.InboundEmail => "inboundemail",
            ActivityType.OutboundEmail => "outboundemail",
            ActivityType.RemoteControl => "remotecontrol",
            ActivityType.DeviceScreen or ActivityType.DeviceVideo or ActivityType.DeviceLog => "devicecapture",
            ActivityType.DeviceSnapshot => "devicesnapshot",
            ActivityType.WorkbenchSession => "workbenchsession",
            ActivityType.OiReport => "oireport",
            ActivityType.OiTable => "oitable",
            _ => "unknown",
        };
    }
}
