/*
 * Returns a profile's groups as text built by IGroupsService and logs how long the lookup took.
 */
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Service.Contracts.Insight;
using Dratavo.Insight.DeviceAnalysis.Core.Data.Models;
using Dratavo.Insight.DeviceAnalysis.Core.Services;
using System.Diagnostics;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;

namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("AccessOI")]
    [Route("groups")]
    public class GroupsController : ApiControllerBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GroupsController));

        private readonly IGroupsService _groupsService;

        public GroupsController(IGroupsService groupsService)
        {
            this._groupsService = groupsService;
        }

        /// <summary>
        /// The route value is optional but the parameter is a non-nullable int, so a plain GET on
        /// groups binds profileId to 0.
        /// </summary>
        [Route("{profileId?}")]
        [HttpGet]
        public IActionResult GetGroups(int profileId)
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                return Content(this._groupsService.GetByProfileId(profileId));
            }
            finally
            {
                // Logging in finally records the time even when the service throws. The #,###
                // format groups thousands, so 1234 ms is written as 1,234ms.
                sw.Stop();
                log.Info($"GroupsController.Get: profileId:{profileId}, Full time: {sw.ElapsedMilliseconds:#,###}ms");
            }
        }
    }
}
