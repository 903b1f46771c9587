using System;
using System.Threading.Tasks;

using log4net;

using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.DorriRo.Framework.MobiControl;

namespace Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs
{
    /// <summary>
    ///     Service to sync information at startup.
    /// </summary>
    public class SyncService : ISyncService
    {
        private readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SyncService));
        private readonly IMobiControlInfoService mcInfoService;
        private readonly IRoleSyncService roleSyncService;
        private readonly IParticipantService mellerexParticipantService;

        /// <summary>
        ///     Constructor for <see cref="SyncService" />.
        /// </summary>
        /// <param name="roleSyncService">Role sync service.</param>
        /// <param name="mobiControlInfoService">MC info service.</param>
        /// <param name="mellerexParticipantService">Participant service.</param>
        /// <param name="batchImportJob">The batch import job.</param>
        public SyncService(
            IRoleSyncService roleSyncService,
            IMobiControlInfoService mobiControlInfoService,
            IParticipantService mellerexParticipantService,
            BatchImportJob batchImportJob)
        {
            this.mcInfoService = mobiControlInfoService;
            this.roleSyncService = roleSyncService;
            this.mellerexParticipantService = mellerexParticipantService;
            this.BatchImportJob = batchImportJob;
        }

        /// <summary>
        ///     The batch import job.
        /// </summary>
        private BatchImportJob BatchImportJob { get; }

        /// <summary>
        ///     Runs the sync process for device and MC groups, permissions and roles.
        /// </summary>
        /// <param name="onStartup">True if it's service startup, default value is false</param>
        public async Task RunDataSync(bool onStartup = false)
        {
            await Task.WhenAll(Task.Run(() => { this.BatchImportJob.RunDataSync(); }),
                               this.mcInfoService.SyncMcInfo());
            await this.SyncPermissions(onStartup);
            await this.mellerexParticipantService.SynchronizeDeviceNames();
        }

        /// <summary>
        ///     Sync permisison from Device Analysis
        /// </summary>
        /// <param name="onStartup">True if it's service startup</param>
        private async Task SyncPermissions(bool onStartup = false)
        {
            try
            {
                if (onStartup)
                {
                    await this.roleSyncService.OnStartup();
                }

                await this.roleSyncService.OnRolesSynced();
            }
            catch (Exception ex)
            {
                this.logger.ErrorFormat("Resetting all session permission failed. {0}", ex);
            }
        }
    }
}
