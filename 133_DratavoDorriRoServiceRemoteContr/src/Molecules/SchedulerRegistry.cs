using FluentScheduler;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Dratavo.DorriRo.Service.RemoteControl.Providers;

namespace Dratavo.DorriRo.Service.RemoteControl.Molecules
{
    /// <summary>
    /// The periodic jobs of a remote control host: removing expired standalone recordings and
    /// orphaned sessions. The jobs are named after the host's connection ID, so they can be removed
    /// with the host.
    /// </summary>
    internal class SchedulerRegistry : Registry
    {
        public SchedulerRegistry(int connectionId, RemoteControlSessionManager sessionManager, IRemoteControlSessionProvider sessionProvider, VideoRecordingConfig videoConfig, RCSessionConfig sessionConfig)
        {
            Schedule(sessionManager.CleanupStandaloneRCTempVideos).WithName($"CleanupStandaloneRCTempVideos{connectionId}").NonReentrant().ToRunNow().AndEvery(videoConfig.CleanupIntervalHours).Hours();
            Schedule(sessionProvider.DeleteOrphanSessions).WithName($"DeleteOrphanSessions{connectionId}").NonReentrant().ToRunEvery(sessionConfig.DeleteOrphanSessionsIntervalMinutes).Minutes();
        }

        /// <summary>
        /// Stops the jobs of the host of the given connection ID.
        /// </summary>
        public static void RemoveJobs(int connectionId)
        {
            JobManager.RemoveJob($"CleanupStandaloneRCTempVideos{connectionId}");
            JobManager.RemoveJob($"DeleteOrphanSessions{connectionId}");
        }
    }
}
