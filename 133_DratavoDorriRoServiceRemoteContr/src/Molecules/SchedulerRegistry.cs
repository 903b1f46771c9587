using FluentScheduler;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Dratavo.DorriRo.Service.RemoteControl.Providers;

namespace Dratavo.DorriRo.Service.RemoteControl.Molecules
{
    /// <summary>
    /// The periodic jobs of a remote control host: removing expired standalone recordings and
    /// orphaned sessions.
    /// </summary>
    internal class SchedulerRegistry : Registry
    {
        public SchedulerRegistry(RemoteControlSessionManager sessionManager, IRemoteControlSessionProvider sessionProvider, VideoRecordingConfig videoConfig, RCSessionConfig sessionConfig)
        {
            Schedule(sessionManager.CleanupStandaloneRCTempVideos).WithName("CleanupStandaloneRCTempVideos").NonReentrant().ToRunNow().AndEvery(videoConfig.CleanupIntervalHours).Hours();
            Schedule(sessionProvider.DeleteOrphanSessions).WithName("DeleteOrphanSessions").NonReentrant().ToRunEvery(sessionConfig.DeleteOrphanSessionsIntervalMinutes).Minutes();
        }
    }
}
