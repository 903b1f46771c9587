/*
 * Offers system-admin control over batch import and data sync, plus a read of the last import
 * result. The constructor signs the account service's connection with a generated help-desk token
 * carrying a SystemAdmin claim, so later account calls such as the credential check run under that
 * identity. RunDataSync first checks that a service account credential exists and only then starts
 * the sync.
 */
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.SelfHost.Providers;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Utils;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Properties;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
  [Route("batchimport")]
  [Authorize]
  [ApiExplorerSettings(IgnoreApi = true)]
  public class BatchImportController : ApiControllerBase, IBatchImportService
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(BatchImportController));

    public BatchImportController(BatchImportJob batchImportJob,
      IAccountService accountService, IMasterServiceProvider masterServiceProvider, ITokenGenerator tokenGenerator, ISyncService syncService)
    {
      BatchImportJob = batchImportJob;
      AccountService = accountService;
      TokenGenerator = tokenGenerator;
      MasterServiceProvider = masterServiceProvider;
      // The identity holds just one claim, SystemAdmin=true. The token is built and applied once
      // per controller instance, before any action runs.
      ClaimsIdentity identity = new ClaimsIdentity();
      identity.AddClaim(new Claim("SystemAdmin", "true"));
      var token = tokenGenerator.GenerateHelpDeskToken(identity);
      accountService.Connection.ApplyToken(token);
      SyncService = syncService;
    }

    private BatchImportJob BatchImportJob { get; }

    private IAccountService AccountService { get; }

    private ITokenGenerator TokenGenerator { get; }

    private IMasterServiceProvider MasterServiceProvider { get; }

    private ISyncService SyncService { get; }

    [HttpPut]
    [Route("sync")]
    [IsSystemAdmin]
    public async Task RunDataSync()
    {
      _logger.TraceBegin();

      // Throws before any sync starts when no service account user name is stored, so the caller
      // gets the 412 response and the sync is never called.
      CheckMcServiceAccount();

      await SyncService.RunDataSync(false);

      _logger.TraceEnd();
    }

    [HttpGet]
    [Route("result")]
    [HasAnyGeneralAccess(DorriRoGlobalUserPermissions.AccessOI)]
    public Task<BatchImportJobResultModel> GetLastJobRunResult()
    {
      _logger.TraceBegin();

      var res = BatchImportJob.GetLastJobRunResult();

      _logger.TraceEnd();

      // The result is fetched synchronously and wrapped in a completed task to fit the
      // Task-returning signature.
      return Task.FromResult(res);
    }
    [HttpPut("enable")]
    [IsSystemAdmin]
    [ProducesResponseType(200)]
    public void EnableBatchImport(
      [FromBody] bool enable)
    {
      TaskSchedulerHelper.EnableBatchImportTask(enable);
    }
    private void CheckMcServiceAccount()
    {
        var credential = AccountService.GetMCServiceCredential();

        // credential.Result waits for the account call to finish. An empty or null user name ends
        // the request with the prepared 412 message.
        if (string.IsNullOrEmpty(credential.Result.UserName))
        {
            var response = Request.CreateErrorResponse(
        HttpStatusCode.PreconditionFailed, Resources.Error_MobiControlServiceAccountRequired);

            throw new System.Web.Http.HttpResponseException(response);
        }
    }
  }
}
