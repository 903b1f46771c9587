using System;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    /// <summary>
    /// Bit positions differ from RCPermissions and RCPermissionsModel. RemoteControl is 8 here but
    /// 1 there, so values cannot be cast between these enums.
    /// </summary>
    [Flags]
    public enum RCACMessages : long
    {
        /// <summary>
        /// RemoteControlFull is a combined mask of low bits, not a single message. Test it with
        /// (value &amp; RemoteControlFull) == RemoteControlFull. A nonzero result alone does not
        /// show a full grant.
        /// </summary>
        RemoteControlFull                   = 0b00000000000000000000000000000000011111111111111111111111111111111,
        /// <summary>
        /// Values from Reset through SystemConfig are consecutive powers of two, from 1 to 4096.
        /// </summary>
        RemoteControlReset                  = 0b00000000000000000000000000000000000000000000000000000000000000001,
        RemoteControlWipe                   = 0b00000000000000000000000000000000000000000000000000000000000000010,
        RemoteControlInput                  = 0b00000000000000000000000000000000000000000000000000000000000000100,
        RemoteControl                       = 0b00000000000000000000000000000000000000000000000000000000000001000,
        RemoteControlService                = 0b00000000000000000000000000000000000000000000000000000000000010000,
        RemoteControlServiceControl         = 0b00000000000000000000000000000000000000000000000000000000000100000,
        RemoteControlViewTasks              = 0b00000000000000000000000000000000000000000000000000000000001000000,
        RemoteControlManageTasks            = 0b00000000000000000000000000000000000000000000000000000000010000000,
        RemoteControlViewRegistry           = 0b00000000000000000000000000000000000000000000000000000000100000000,
        RemoteControlUpdateRegistry         = 0b00000000000000000000000000000000000000000000000000000001000000000,
        RemoteControlViewFiles              = 0b00000000000000000000000000000000000000000000000000000010000000000,
        RemoteControlUpdateFiles            = 0b00000000000000000000000000000000000000000000000000000100000000000,
        RemoteControlSystemConfig           = 0b00000000000000000000000000000000000000000000000000001000000000000,
        RemoteControlCommands               = 0b00000000000000000000000000000000000000000000000001000000000000000,
        RemoteControlWithoutNotification    = 0b00000000000000000000000000000000000000000000000010000000000000000,
        RemoteControlViewSystemInfo         = 0b00000000000000000000000000000000000100000000000000000000000000000
    }
}
