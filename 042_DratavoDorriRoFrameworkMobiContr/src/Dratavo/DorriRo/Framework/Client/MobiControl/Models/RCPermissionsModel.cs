/*
 * Int-backed flags set of remote-control permissions in which each of the thirteen members owns
 * one bit, 0 through 12, and a grant is the bitwise OR of members. For example, RemoteControl |
 * RemoteControlViewFiles = 1 + 2 = 3. The names and bits 0–11 match RCPermissions.
 */
using System;

namespace Dratavo.DorriRo.Framework.Client.MobiControl.Models
{
    [Flags]
    public enum RCPermissionsModel : int
    {
        RemoteControl                     = 0b00000000000000000000000000000001,
        RemoteControlViewFiles            = 0b00000000000000000000000000000010,
        RemoteControlUpdateFiles          = 0b00000000000000000000000000000100,
        RemoteControlViewRegistry         = 0b00000000000000000000000000001000,
        RemoteControlUpdateRegistry       = 0b00000000000000000000000000010000,
        RemoteControlViewTasks            = 0b00000000000000000000000000100000,
        RemoteControlManageTasks          = 0b00000000000000000000000001000000,
        RemoteControlViewSystemInfo       = 0b00000000000000000000000010000000,
        RemoteControlCommands             = 0b00000000000000000000000100000000,
        RemoteControlScripting            = 0b00000000000000000000001000000000,
        RemoteControlInput                = 0b00000000000000000000010000000000,
        RemoteControlWithoutNotification  = 0b00000000000000000000100000000000,
        /// <summary>
        /// Bit 12 (4096) has no named counterpart in RCPermissions, so a value with it set becomes
        /// an unnamed bit when cast there.
        /// </summary>
        RemoteControlWebConsole           = 0b00000000000000000001000000000000
    }
}
