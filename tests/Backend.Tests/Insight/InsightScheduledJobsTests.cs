using System.Collections.Generic;
using System.Threading.Tasks;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;
using Xunit;

namespace Backend.Tests.Insight;

/// <summary>
/// The device-analysis scheduled work (047): the data-processing job that closes each import run and the
/// data sync the service runs at start.
/// </summary>
public sealed class InsightScheduledJobsTests
{
    private readonly List<string> _calls = new();

    private IBatchImportDataProvider DataProvider() => FakeOf.Create<IBatchImportDataProvider>(
        ("Commit", (_, args) => { lock (_calls) _calls.Add("Commit " + args[0]); return null; }),
        ("ExecuteSyncMc", (_, _) => { lock (_calls) _calls.Add("ExecuteSyncMc"); return null; }),
        ("ExecuteBatchCookAll", (_, _) => { _calls.Add("ExecuteBatchCookAll"); return null; }));

    [Fact]
    public void DataProcessing_InDataSyncMode_CommitsTheImportThenSyncsTheDeviceServerData()
    {
        new InitiateDataProcessingTask(DataProvider(), new BatchDataProcessingModel(BatchDataProcessingMode.DataSync)).Execute();

        Assert.Equal(["Commit All", "ExecuteSyncMc"], _calls);
    }

    [Fact]
    public void DataProcessing_AfterAFullImport_CooksAllData()
    {
        new InitiateDataProcessingTask(DataProvider(), new BatchDataProcessingModel()).Execute();

        Assert.Equal(["Commit All", "ExecuteBatchCookAll"], _calls);
    }

    [Fact]
    public async Task StartupSync_SyncsTheImportThenTheRolesAndDeviceNames()
    {
        void Record(string call) { lock (_calls) _calls.Add(call); }
        var roles = FakeOf.Create<IRoleSyncService>(
            ("OnStartup", (_, _) => { Record("OnStartup"); return Task.CompletedTask; }),
            ("OnRolesSynced", (_, _) => { Record("OnRolesSynced"); return Task.CompletedTask; }));
        var participants = FakeOf.Create<IParticipantService>(("SynchronizeDeviceNames", (_, _) => { Record("SynchronizeDeviceNames"); return Task.CompletedTask; }));
        var sync = new SyncService(roles, FakeOf.Create<IMobiControlInfoService>(), FakeOf.Create<IMobiControlClientProvider>(), participants,
            new BatchImportJob(DataProvider()));

        await sync.RunDataSync(onStartup: true);

        Assert.Equal(["ExecuteSyncMc", "OnStartup", "OnRolesSynced", "SynchronizeDeviceNames"], _calls);
    }
}
