namespace SolvaVik.Enums;

public enum NotificationScenario
{
    /// <summary>
    /// The notification has no special characteristics and will display in a manner consistent with all other toast scenarios on each given platform.
    /// For example, on Windows desktop apps, the default notification remains on-screen for 7 seconds.
    /// </summary>
    Default,
    /// <summary>
    /// This scenario will show up in the same location where Cortana usually displays.
    /// The toast will remain on-screen for a long time that is consistent with what we display for an incoming call.
    /// This scenario will also play the default ringtone set by the user, or if none has been set, the default one provided by the system.
    /// </summary>
    IncomingCall
}
