using System;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models;

/// <summary>
/// Represents the list of general permissions on remote control.
/// </summary>
[Flags]
public enum RCPermissionsModel
{
    // Remote control gives all permissions.
    RemoteControl = 0x0001,
    // Device Properties -> Files, viewfilesystem is true,
    RemoteControlViewFiles = 0x0002,
    // Device Properties -> Files, updatefilesystem is true,
    RemoteControlUpdateFiles = 0x0004,
    // Device Properties ->Registry, viewregistry is true,
    RemoteControlViewRegistry = 0x0008,
    // Device Properties -> Registry, updateregistry is true,
    RemoteControlUpdateRegistry = 0x0010,
    // Device Properties -> Tasks, viewprocess is true,
    RemoteControlViewTasks = 0x0020,
    // Device Properties -> Tasks, terminateprocess is true,
    RemoteControlManageTasks = 0x0040,
    // Device Properties -> SystemInfo, viewsysteminfo is true,
    RemoteControlViewSystemInfo = 0x0080,
    // Device Properties -> Command Prompt, executecommand is true,
    RemoteControlCommands = 0x0100,
    // Device Properties -> Script, remotecontrol is true,
    RemoteControlScripting = 0x0200,
    // Remote Control is allowed to change device input if the agent has "Remote Control allowed"
    RemoteControlInput = 0x0400,
    // Remote Control without any local notifications.
    RemoteControlWithoutNotification = 0x0800,
    RemoteControlWebConsole = 0x1000 
}
