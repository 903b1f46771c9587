using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Insight;

/// <summary>
/// The device analysis service's batch import: run a data sync, read the last run's result,
/// switch the scheduled import on or off.
/// </summary>
[ServiceClient("deviceAnalysis")]
[RoutePrefix("batchimport")]
public interface IBatchImportService : IBasicConnection
{
    [HttpPut]
    [Route("sync")]
    Task RunDataSync();

    [HttpGet]
    [Route("result")]
    Task<BatchImportJobResultModel> GetLastJobRunResult();

    [HttpPut]
    [Route("enable")]
    void EnableBatchImport(bool enable);
}
