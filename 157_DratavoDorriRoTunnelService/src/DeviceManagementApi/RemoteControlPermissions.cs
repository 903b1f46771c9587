namespace Dratavo.DorriRo.Tunnel.Service.DeviceManagementApi
{
    /// <summary>
    /// Definition for Remote Control Permissions.
    /// </summary>
    [System.Flags]
    public enum RemoteControlPermissions : long
    {
        // Summary:
        //     Allows the user to remotely interact with a mobile device using different features
        //     for example Finder, File Manager, MobiFlash, Screenshot, Reboot and Power Off,
        //     and so on.
        RemoteControl = 1,
        //
        // Summary:
        //     Allows the the user to access all the files on the file system of a mobile device.
        RemoteControlViewFiles = 2,
        //
        // Summary:
        //     Allows the the user to edit, save or send files, from the file system of a mobile
        //     device to the server. Requires the CoreService_RemoteControlViewFiles permission.
        RemoteControlUpdateFiles = 4,
        //
        // Summary:
        //     Allows the user to view the registry of the mobile device. Windows devices only.
        RemoteControlViewRegistry = 8,
        //
        // Summary:
        //     Allows the user to update registry in the mobile device. Windows devices only.
        //     Requires the CoreService_RemoteControlViewRegistry permission.
        RemoteControlUpdateRegistry = 16,
        //
        // Summary:
        //     Allows the user to view the tasks on a mobile device.
        RemoteControlViewTasks = 32,
        //
        // Summary:
        //     Allows the user to interact and manage the tasks on the device. This includes
        //     Launching an application on the mobile device or terminating tasks that are currently
        //     running. Requires the CoreService_RemoteControlViewTasks permission.
        RemoteControlManageTasks = 64,
        //
        // Summary:
        //     Allows the user to view the system information of the mobile device.
        RemoteControlViewSystemInfo = 128,
        //
        // Summary:
        //     Allows the user to send commands to the device and download the response to the
        //     MobiControl® server at path ProgramData\DRATAVO\MobiControl\DownloadedFiles\SendCommand.
        //     This only works with COM and PowerShell. Requires the CoreService_RemoteControlViewFiles
        //     permission.
        RemoteControlCommands = 256,
        //
        // Summary:
        //     Allows the user to send text messages to the device. Requires the CoreService_RemoteControlViewFiles
        //     permission.
        RemoteControlScripting = 512,
        //
        // Summary:
        //     Allows the user to use input options, for example mouse left click, mouse right
        //     click, mouse hover, emulate keyboard strokes on the device screen. Requires the
        //     CoreService_RemoteControlViewFiles permission.
        RemoteControlInput = 1024,
        //
        // Summary:
        //     Allows the user to remotely control a device without notifying the device user
        //     that their device is being remotely controlled. Requires the CoreService_RemoteControlViewFiles
        //     permission.
        RemoteControlWithoutNotification = 2048,
        //
        // Summary:
        //     Allows the user to remotely access the command line using an ssh shell for Android,
        //     Linux, and/or iOS. This only works with Dorriro and DRATAVO Prism. Requires the CoreService_RemoteControlViewFiles
        //     and CoreService_RemoteControlScripting permissions.
        RemoteControlWebConsole = 4096
    }
}
