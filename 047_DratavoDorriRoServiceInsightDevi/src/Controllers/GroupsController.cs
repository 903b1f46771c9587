namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    using System.Diagnostics;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.DorriRo.Framework.RestApi.Security;
    using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Services;
    using ILog = log4net.ILog;
    using LogManager = log4net.LogManager;

    /// <summary>
    /// Handles requests related to groups.
    /// </summary>
    [Route("groups")]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("AccessOI")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class GroupsController : ApiControllerBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GroupsController));
        private readonly IGroupsService groupsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupsController"/> class.
        /// </summary>
        /// <param name="groupsService">The group service.</param>
        public GroupsController(IGroupsService groupsService)
        {
            this.groupsService = groupsService;
        }

        /// <summary>
        /// Gets the groups for the reports UI.
        /// </summary>
        /// <param name="profileId">The profile identifier.</param>
        /// <returns>The groups.</returns>
        [Route("{profileId?}")]
        [HttpGet]
        public IActionResult GetGroups(int profileId)
        {
            // The timing covers only the service call and content creation, not the writing of the
            // response.
            var stopWatch = Stopwatch.StartNew();

            // The finally block logs the elapsed time even when the service throws, so failed
            // calls are timed too.
            try
            {
                return Content(this.groupsService.GetByProfileId(profileId));
            }
            finally
            {
                stopWatch.Stop();
                // The "#,###" format writes a 0 ms duration as an empty string and 1234 ms as
                // "1,234".
                log.Info($"GroupsController.Get: profileId:{profileId}, Full time: {stopWatch.ElapsedMilliseconds:#,###}ms");
            }
        }
    }
}
