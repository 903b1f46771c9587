/*
 * Defines the live-view contracts. A session forwards payloads to devices or to Xds and lists its
 * device ids. An inspector starts, resumes, pauses and stops sessions, inspects messages and
 * processes indoor position updates. Three inspection outcomes are also defined.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

public enum InspectionAction
{
    KeepUnchanged,
    Update,
    Suppress
}

public interface ILiveViewSession
{
    int SessionId { get; }
    Task ForwardToDevices(string payload, IReadOnlyCollection<string> deviceIds);
    Task SendToXds(string payload);
    IReadOnlyCollection<string> GetDeviceIds();
}

public interface ILiveViewInspector
{
    Task<IReadOnlyCollection<string>> StartSession(ILiveViewSession liveViewSession, object filter, IReadOnlyCollection<string> deviceIds);
    Task<IReadOnlyCollection<string>> ResumeSession(IReadOnlyCollection<string> allDeviceIds);
    Task<InspectionResult> Inspect(string messageType, string style, object deviceList);
    UpdateResult ProcessUpdate(LiveViewIndoorPosition position);
    Task PauseSession();
    Task StopSession();
    Task StopSession(string deviceId);
}
