/*
 * Serves the "supportqueue" routes for listing, reading, validating, saving, enabling or
 * disabling, and deleting support queues. Reads join the queue data from the queue service with
 * role permissions from the role service, reduced to one CreateConversation flag per role. Saves
 * write the queue first and the role permissions second. Wherever a service returns a non-null
 * error or validation result, the action answers 403 with that content instead of 400. Deletion
 * runs in a fixed order: disable the queue if it is enabled, close its new requests, then delete
 * it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Configurations;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Properties;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Controllers
{
    [LicenseAuthorize]
    [Authorize]
    [IsSystemAdmin]
    [Route("supportqueue")]
    public class SupportQueueConfigurationController : ApiController
    {
        private readonly ILogger<SupportQueueConfigurationController> logger;
        private readonly ISupportQueueService supportQueueService;
        private readonly ISupportRequestService supportRequestService;
        private readonly IXSightRoleService roleService;

        public SupportQueueConfigurationController(
            ILogger<SupportQueueConfigurationController> logger,
            ISupportQueueService supportQueueService,
            ISupportRequestService supportRequestService,
            IXSightRoleService roleService)
        {
            // Any null dependency throws here, so a wiring problem fails when the controller is
            // built rather than on the first request that uses it.
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.supportQueueService = supportQueueService ?? throw new ArgumentNullException(nameof(supportQueueService));
            this.supportRequestService = supportRequestService ?? throw new ArgumentNullException(nameof(supportRequestService));
            this.roleService = roleService ?? throw new ArgumentNullException(nameof(roleService));
        }

        [HttpGet]
        [Route("")]
        public async Task<List<SupportQueue>> GetAllSupportQueues()
        {
            return await this.supportQueueService.GetAllSupportQueues();
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<IActionResult> GetSupportQueue([FromRoute] int id)
        {
            // Only the queue is checked for null; the connection ID and the filter are passed
            // through as they are, and either may be null.
            var (queue, mcConnectionId, filter) = await supportQueueService.GetSupportQueueAndProfile(id);

            if (queue == null)
            {
                return Content(HttpStatusCode.NotFound, Resources.SupportQueue_QueueNotFound);
            }

            // A null permissions result leaves Permissions null in the response, through the
            // null-conditional Select. Select is deferred, so the role mapping runs only when the
            // result is enumerated, for example during serialization.
            var permissions = await roleService.GetResourceRolePermissions(ResourceType.SupportQueue, queue.Id);

            var result = new SupportQueueConfiguration
            {
                Queue = queue,
                Permissions = permissions?.Select(role => new SupportQueuePermissionItem
                {
                    RoleId = role.RoleId,
                    IsAllowed = role.Permissions.Any(p => p.Id == (int)Permission.CreateConversation && p.IsAllowed)
                }),
                McConnectionId = mcConnectionId,
                DeviceProfileFilter = filter
            };

            return Ok(result);
        }

        [HttpPost]
        [Route("validate")]
        public async Task<IActionResult> ValidateQueueSettings([FromBody] SupportQueue supportQueue)
        {
            // A null result means the settings passed. Any other value is a failure and goes back
            // to the caller as the 403 body.
            var validationResults = await supportQueueService.ValidateQueueSettings(supportQueue);
            if (validationResults is not null)
            {
                return Content(HttpStatusCode.Forbidden, validationResults);
            }

            return Ok();
        }
        
        [HttpPut]
        [Route("")]
        public async Task<IActionResult> UpdateSupportQueue([FromBody] SupportQueueConfiguration queueConfiguration)
        {
            // A missing body or a missing Queue returns 400 before anything is saved.
            if (queueConfiguration?.Queue == null)
            {
                return BadRequest();
            }

            // The service returns either the saved queue or errors. When the queue is null, the
            // action returns 403 with the errors and leaves role permissions untouched.
            var (queue, errors) = await supportQueueService.AddOrUpdateSupportQueue(queueConfiguration.Queue, queueConfiguration.McConnectionId, queueConfiguration.DeviceProfileFilter);
            if (queue is null)
            {
                return Content(HttpStatusCode.Forbidden, errors);
            }

            // A null Permissions list leaves the existing role permissions as they are. An empty
            // list still makes the update call, with no entries.
            if (queueConfiguration.Permissions != null)
            {
                var updates = new List<UpdateResourceRolesEntity>();
                foreach (var entity in queueConfiguration.Permissions)
                {
                    // Each item becomes exactly one update, for CreateConversation only, so no
                    // other permission IDs are sent. Duplicate role IDs are passed on as separate
                    // entries.
                    var permissions = new PermissionUpdate[]
                    {
                        new()
                        {
                            Id = (int)Permission.CreateConversation,
                            IsAllowed = entity.IsAllowed
                        }
                    };

                    updates.Add(new UpdateResourceRolesEntity
                    {
                        RoleId = entity.RoleId,
                        Permissions = permissions
                    });
                }

                // The queue is already saved here; a permission failure is logged and rethrown, so
                // the caller does not take the permissions as saved.
                try
                {
                    await roleService.UpdateResourcesRolePermissions(queue.Id, ResourceType.SupportQueue, updates);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Failed to update permissions for queue ID = {Id}", queue.Id);
                    throw;
                }
            }

            // The returned ID comes from the queue the service handed back, not from the posted
            // body.
            return Ok(queue.Id);
        }

        [HttpPut]
        [Route("{id}/enable")]
        public async Task<IActionResult> UpdateSupportQueueEnabled([FromRoute] int id, [FromBody] bool enabled)
        {
            // A non-null error returns 403 with the error; null means the change was applied.
            var error = await supportQueueService.EnableOrDisableSupportQueue(id, enabled);
            if (error is not null)
            {
                return Content(HttpStatusCode.Forbidden, error);
            }

            return Ok();
        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<IActionResult> DeleteSupportQueue([FromRoute] int id)
        {
            // The lookup comes first so that a missing queue gives 404 before any state changes.
            var supportQueue = await supportQueueService.GetSupportQueue(id);
            if (supportQueue == null)
            {
                return NotFound();
            }

            // An enabled queue is disabled before its requests are closed. If disabling fails, the
            // action returns 403 and stops, so no requests are closed and nothing is deleted.
            if (supportQueue.Enabled)
            {
                var disableError = await supportQueueService.EnableOrDisableSupportQueue(id, false);
                if (disableError is not null)
                {
                    return Content(HttpStatusCode.Forbidden, disableError);
                }
            }

            // This runs before the delete. If the delete then fails, the requests stay closed and
            // the queue stays disabled.
            await supportRequestService.CloseAllNewRequests(id);

            var error = await supportQueueService.DeleteSupportQueue(id);
            if (error is not null)
            {
                return Content(HttpStatusCode.Forbidden, error);
            }

            return Ok();
        }
    }
}
