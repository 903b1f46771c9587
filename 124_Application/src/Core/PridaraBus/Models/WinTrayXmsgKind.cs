namespace Application.Core.PridaraBus.Models;

/// <summary>
/// Kinds of the messages sent to the tray helper (the names its IpcMessageReceived handler switches on).
/// </summary>
public static class WinTrayXmsgKind
{
    public const string FLASH_ACTION = "flash_action";
    public const string WATCHLIST_NOTIFY = "watchlist_notify";
    public const string FD_HUNT_START_NOTIFY = "fd_hunt_start_notify";
}
