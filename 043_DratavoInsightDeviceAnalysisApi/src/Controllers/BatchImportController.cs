/*
 * Exposes two batch-import endpoints: a system-admin PUT that starts a data sync and a GET that
 * returns the last batch import job result. The constructor gives the injected account service a
 * generated token that carries a SystemAdmin claim. Later calls through that service, such as the
 * credential lookup done before a sync, then carry that token. A sync only starts after the
 * credential returned by GetMCServiceCredential is found to have a user name. Otherwise the
 * request ends with 412 Precondition Failed and a resource error message.
 */
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi;
using Dratavo.HelpDesk.Framework.SelfHost.Providers;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Account.RestApi.Authorization;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.HelpDesk.Service.Contracts.Insight;
using Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs;
using Dratavo.Insight.DeviceAnalysis.Api.Properties;
using Dratavo.DorriRo.Framework.MobiControl;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using IBatchImportService = Dratavo.HelpDesk.Service.Contracts.Insight.IBatchImportService;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Service.Contracts.Common;

namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [Authorize]
    [Route("batchimport")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class BatchImportController : ApiControllerBase, IBatchImportService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BatchImportController));
        private readonly IDeviceGroupAccessService deviceGroupAccessMgr;
        private readonly IMobiControlInfoService mobiControlInfoService;

        public BatchImportController(
            BatchImportJob batchImportJob,
            IAccountService accountService,
            IMasterServiceProvider masterServiceProvider,
            ITokenGenerator tokenGenerator,
            ISyncService syncService)
        {
            BatchImportJob = batchImportJob;
            AccountService = accountService;
            TokenGenerator = tokenGenerator;
            MasterServiceProvider = masterServiceProvider;
            // Builds an identity whose only claim is SystemAdmin set to "true", turns it into a
            // token and applies it to the account service connection. This runs each time the
            // controller is constructed, before any action uses AccountService.
            var claimsIdentity = new ClaimsIdentity();
            claimsIdentity.AddClaim(new Claim("SystemAdmin", "true"));
            var token = tokenGenerator.GenerateHelpDeskToken(claimsIdentity);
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
            log.TraceBegin();

            // Checked before the sync, so a missing service credential stops the request with 412
            // and SyncService.RunDataSync is never called.
            this.CheckMcServiceConfigured();

            await SyncService.RunDataSync();

            log.TraceEnd();
        }
        [HttpGet]
        [Route("result")]
        [HasAnyGeneralAccess("AccessOI")]
        public Task<BatchImportJobResultModel> GetLastJobRunResult()
        {
            log.TraceBegin();
            // The job result is read synchronously and wrapped with Task.FromResult to fit the
            // Task-returning signature the action declares.
            var result = BatchImportJob.GetLastJobRunResult();
            log.TraceEnd();
            return Task.FromResult(result);
        }

        private void CheckMcServiceConfigured()
        {
            // Waits synchronously on the credential task's Result until it completes. A null or
            // empty user name counts as not configured.
            if (string.IsNullOrEmpty(AccountService.GetMCServiceCredential().Result.UserName))
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.PreconditionFailed, Resources.Error_MobiControlServiceAccountRequired));
            }
        }
    }
}
