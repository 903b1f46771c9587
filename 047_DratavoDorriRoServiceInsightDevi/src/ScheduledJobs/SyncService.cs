using log4net;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs;

public class SyncService : ISyncService
{
    private readonly log4net.ILog _logger = LogManager.GetLogger(typeof(SyncService));

    public SyncService(
        IRoleSyncService roleSyncService,
        IMobiControlInfoService mobiControlInfoService,
        IMobiControlClientProvider mobiControlClientProvider,
        IParticipantService mellerexParticipantService,
        BatchImportJob batchImportJob)
    {
        _mobiControlInfoService = mobiControlInfoService;
        _roleSyncService = roleSyncService;
        _mobiControlClientProvider = mobiControlClientProvider;
        _mellerexParticipantService = mellerexParticipantService;
        BatchImportJob = batchImportJob;
    }
    private BatchImportJob BatchImportJob { get; }
    public async Task RunDataSync(bool onStartup = false)
    {
        // The batch import runs on the thread pool in parallel with the MC info sync.
        var batchImportTask = Task.Run(() =>
        {
            BatchImportJob.RunDataSync();
        });

        var mcConnections = await _mobiControlClientProvider.GetAllMConnections();
        var mcInfoTask = _mobiControlInfoService.SyncMcInfo(mcConnections);

        // Roles are synced only after both the import and the info sync finish; a failure in
        // either skips everything that follows.
        await Task.WhenAll(batchImportTask, mcInfoTask);

        await SyncRolesAndResetPermissions(onStartup);

        await _mellerexParticipantService.SynchronizeDeviceNames();
    }

    private readonly IMobiControlInfoService _mobiControlInfoService;
    private readonly IRoleSyncService _roleSyncService;
    private readonly IMobiControlClientProvider _mobiControlClientProvider;
    private readonly IParticipantService _mellerexParticipantService;

    private async Task SyncRolesAndResetPermissions(bool onStartup = false)
    {
        // Reset all session permissions, which triggers a client side update if permissions change for the session.
        // This must be done AFTER all the role syncing to make sure the online user permissions are up to date.

        // Wrapped in a try/catch so that syncing roles does not get disabled if this fails.

        try
        {
            // The startup step runs only on the first sync, and always before OnRolesSynced.
            if (onStartup)
            {
                await _roleSyncService!.OnStartup();
            }

            await _roleSyncService.OnRolesSynced();
        }
        catch (System.Exception ex)
        {
            // Logged and swallowed, so device-name synchronization still runs afterwards.
            _logger.ErrorFormat("Resetting all session permission failed. {0}", ex);
        }
    }
}
