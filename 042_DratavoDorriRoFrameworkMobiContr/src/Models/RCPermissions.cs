/*
 * Long-backed flags set of remote-control permissions in which each of the twelve members owns one
 * bit, 0 through 11, so a grant is their bitwise OR. For example, RemoteControl |
 * RemoteControlUpdateFiles = 1 + 4 = 5.
 */
using System;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    /// <summary>
    /// With Flags, ToString lists a combined value by name, so 5 prints both member names; because
    /// no member is 0, an empty set prints as 0.
    /// </summary>
    [Flags]
    public enum RCPermissions : long
    {
        RemoteControl                   = 0b00000000000000000000000000000000000000000000000000000000000000001,
        RemoteControlViewFiles          = 0b00000000000000000000000000000000000000000000000000000000000000010,
        RemoteControlUpdateFiles        = 0b00000000000000000000000000000000000000000000000000000000000000100,
        RemoteControlViewRegistry       = 0b00000000000000000000000000000000000000000000000000000000000001000,
        RemoteControlUpdateRegistry     = 0b00000000000000000000000000000000000000000000000000000000000010000,
        RemoteControlViewTasks          = 0b00000000000000000000000000000000000000000000000000000000000100000,
        RemoteControlManageTasks        = 0b00000000000000000000000000000000000000000000000000000000001000000,
        RemoteControlViewSystemInfo     = 0b00000000000000000000000000000000000000000000000000000000010000000,
        RemoteControlCommands           = 0b00000000000000000000000000000000000000000000000000000000100000000,
        RemoteControlScripting          = 0b00000000000000000000000000000000000000000000000000000001000000000,
        RemoteControlInput              = 0b00000000000000000000000000000000000000000000000000000010000000000,
        /// <summary>
        /// The highest bit here is 2048, so every combination of named members lies between 1 and
        /// 4095.
        /// </summary>
        RemoteControlWithoutNotification= 0b00000000000000000000000000000000000000000000000000000100000000000
    }
}
