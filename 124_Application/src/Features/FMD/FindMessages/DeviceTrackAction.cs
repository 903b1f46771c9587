namespace Application.Features.FMD.FindMessages;

/// <summary>
/// Commands ("cmd") of a track-start request between the agent and the server.
/// </summary>
public enum DeviceTrackAction
{
    Ping = 1,
    BackgroundTrack = 2,
    StopTrack = 3,
    LocationRefresh = 4
}

public partial record TrkStartReq
{
    /// <summary>
    /// Commands the agent itself sends: Start asks the hunted device for its info (answered like a
    /// ping), Track for its locations (answered like a location refresh).
    /// </summary>
    public static class TrkStartCmd
    {
        public const int Start = (int)DeviceTrackAction.Ping;
        public const int Track = (int)DeviceTrackAction.LocationRefresh;
    }
}
