/*
 * Serves HTTP endpoints for system administrators to list, read, validate, create or update,
 * enable or disable, and delete support queues. Queue storage and validation go to the support
 * queue service. Each role's access permission on a queue is read from and written to the role
 * service, keyed by the support queue resource type and the queue id. A read merges the queue, its
 * connection id, its device profile filter and the role permissions into one configuration object.
 * An update splits that object apart again and saves the queue first, so the queue id is known
 * before permissions are written. Validation errors come back as 403 responses that carry the
 * error content.
 */
namespace Dratavo.Mellerex.Integration.Xds.Controllers
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;
    using Dratavo.HelpDesk.Framework.RestApi.Security;
    using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
    using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
    using Dratavo.Mellerex.Integration.Xds.Configurations;
    using Dratavo.Mellerex.Share.Model.SupportRequest;
    using Dratavo.Mellerex.Share.Properties;
    using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;

    /// <summary>
    /// The support queue configuration controller configuration.
    /// </summary>
    [LicenseAuthorize]
    [Authorize]
    [IsSystemAdminAttribute]
    [Route("supportqueue")]
    public class SupportQueueConfigurationController : System.Web.Http.ApiController
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger<SupportQueueConfigurationController> logger;

        /// <summary>
        /// The support queue service.
        /// </summary>
        private readonly ISupportQueueService supportQueueService;

        /// <summary>
        /// The support request service.
        /// </summary>
        private readonly ISupportRequestService supportRequestService;

        /// <summary>
        /// The role service used to configure permissions for support queues.
        /// </summary>
        private readonly IXSightRoleService roleService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SupportQueueConfigurationController"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="supportQueueService">The support queue service.</param>
        /// <param name="supportRequestService">The support request service.</param>
        /// <param name="roleService">The role service.</param>
        public SupportQueueConfigurationController(ILogger<SupportQueueConfigurationController> logger, ISupportQueueService supportQueueService, ISupportRequestService supportRequestService, IXSightRoleService roleService)
        {
            // Every dependency is checked here, so a missing registration fails when the
            // controller is built rather than on the first request that uses it.
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.supportQueueService = supportQueueService ?? throw new ArgumentNullException(nameof(supportQueueService));
            this.supportRequestService = supportRequestService ?? throw new ArgumentNullException(nameof(supportRequestService));
            this.roleService = roleService ?? throw new ArgumentNullException(nameof(roleService));
        }

        /// <summary>
        /// Gets all support queues.
        /// </summary>
        /// <returns>A task containing the list of all support queues.</returns>
        [HttpGet]
        [Route("")]
        public async Task<System.Collections.Generic.List<SupportQueue>> GetAllSupportQueues()
        {
            // Returns the service's list as is, with no filtering or mapping.
            return await this.supportQueueService.GetAllSupportQueues();
        }

        /// <summary>
        /// Get a support queue by id.
        /// </summary>
        /// <param name="id">Queue id.</param>
        /// <returns>Support queue object.</returns>
        [HttpGet]
        [Route("{id}")]
        public async Task<IActionResult> GetSupportQueue([FromRoute] int id)
        {
            // The service returns the queue, its stored connection id and its device profile
            // filter as one tuple. A null queue means no queue has this id.
            var (queue, mcConnectionId, filter) = await this.supportQueueService.GetSupportQueueAndProfile(id);
            if (queue == null)
            {
                return this.Content(HttpStatusCode.NotFound, Resources.SupportQueue_QueueNotFound);
            }

            // The result may be null. The null-conditional Select below then leaves Permissions
            // null instead of throwing.
            var rolePermissions = await this.roleService.GetResourceRolePermissions(ResourceType.SupportQueue, queue.Id);
            // Each role maps to one item. IsAllowed is true only if that role holds a support
            // queue access permission that is allowed. A role that has only other permissions, or
            // a denied access entry, comes out false. The Select is deferred and runs when the
            // sequence is enumerated.
            var configuration = new SupportQueueConfiguration
            {
                Queue = queue,
                Permissions = rolePermissions?.Select(role => new SupportQueuePermissionItem
                {
                    RoleId = role.RoleId,
                    IsAllowed = role.Permissions.Any(p => p.Id == (int)PermissionType.SupportQueueAccess && p.IsAllowed),
                }),
                McConnectionId = mcConnectionId,
                DeviceProfileFilter = filter,
            };

            return this.Ok(configuration);
        }

        /// <summary>
        /// Validates the queue settings.
        /// </summary>
        /// <param name="supportQueue">The support queue.</param>
        /// <returns>The <see cref="IActionResult"/>.</returns>
        [HttpPost]
        [Route("validate")]
        public async Task<IActionResult> ValidateQueueSettings([FromBody] SupportQueue supportQueue)
        {
            // A null result means the settings passed. Any non-null value is sent back as the body
            // of a 403 response.
            var validationErrors = await this.supportQueueService.ValidateQueueSettings(supportQueue);
            if (validationErrors != null)
            {
                return this.Content(HttpStatusCode.Forbidden, validationErrors);
            }

            return this.Ok();
        }

        /// <summary>
        /// Add or update an exiting support queue.
        /// </summary>
        /// <param name="queueConfiguration">Support queue object.</param>
        /// <returns>Support queue id.</returns>
        [HttpPut]
        [Route("")]
        public async Task<IActionResult> UpdateSupportQueue([FromBody] SupportQueueConfiguration queueConfiguration)
        {
            // A missing body and a body without a queue are both rejected before the service is
            // called.
            if (queueConfiguration?.Queue == null)
            {
                return this.BadRequest();
            }

            // A null queue means validation failed, and the errors are in the second tuple
            // element. On success, the returned queue supplies the id used for permissions below.
            var (queue, validationErrors) = await this.supportQueueService.AddOrUpdateSupportQueue(queueConfiguration.Queue, queueConfiguration.McConnectionId, queueConfiguration.DeviceProfileFilter);
            if (queue == null)
            {
                return this.Content(HttpStatusCode.Forbidden, validationErrors);
            }

            // If Permissions is null, the role service is not called and existing role permissions
            // are left alone. An empty list still calls it, with no entries.
            if (queueConfiguration.Permissions != null)
            {
                // Each requested item becomes an update for exactly one permission, support queue
                // access, set to that item's IsAllowed. ToList runs the projection once, before
                // the call.
                var resourceRoles = queueConfiguration.Permissions.Select(permission => new UpdateResourceRolesEntity
                {
                    RoleId = permission.RoleId,
                    Permissions = new[]
                    {
                        new PermissionUpdate
                        {
                            Id = (int)PermissionType.SupportQueueAccess,
                            IsAllowed = permission.IsAllowed,
                        },
                    },
                }).ToList();
                // This runs after the queue call has already returned, and nothing here reverses
                // that call. The failure is logged with the queue id and then rethrown, so the
                // caller still sees it.
                try
                {
                    await this.roleService.UpdateResourcesRolePermissions(queue.Id, ResourceType.SupportQueue, resourceRoles);
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, "Failed to update permissions for queue ID = {Id}", queue.Id);
                    throw;
                }
            }

            // The response body is the id of the queue returned by the service.
            return this.Ok(queue.Id);
        }

        /// <summary>
        /// Enable or disable a support queue.
        /// </summary>
        /// <param name="id">Support queue id.</param>
        /// <param name="enabled">Specifies whether support queue is enabled or not.</param>
        /// <returns>The <see cref="IActionResult"/>.</returns>
        [HttpPut]
        [Route("{id}/enable")]
        public async Task<IActionResult> UpdateSupportQueueEnabled([FromRoute] int id, [FromBody] bool enabled)
        {
            // As with validation, a non-null result holds the errors and becomes a 403 response.
            var validationErrors = await this.supportQueueService.EnableOrDisableSupportQueue(id, enabled);
            if (validationErrors != null)
            {
                return this.Content(HttpStatusCode.Forbidden, validationErrors);
            }

            return this.Ok();
        }

        /// <summary>
        /// Deletes support queue.
        /// </summary>
        /// <param name="id">Queue id.</param>
        /// <returns>The <see cref="IActionResult"/>.</returns>
        [HttpDelete]
        [Route("{id}")]
        public async Task<IActionResult> DeleteSupportQueue([FromRoute] int id)
        {
            // Deletion runs in a fixed order: confirm the queue exists, disable it if it is
            // enabled, close its new requests, then delete it.
            var queue = await this.supportQueueService.GetSupportQueue(id);
            if (queue == null)
            {
                return this.NotFound();
            }

            // If disabling fails, the request stops with 403 before any request is closed or the
            // queue is deleted.
            if (queue.Enabled)
            {
                var validationErrors = await this.supportQueueService.EnableOrDisableSupportQueue(id, false);
                if (validationErrors != null)
                {
                    return this.Content(HttpStatusCode.Forbidden, validationErrors);
                }
            }

            // New requests in the queue are closed before the delete call. If the delete then
            // fails, those requests stay closed.
            await this.supportRequestService.CloseAllNewRequests(queueId: id);

            // A non-null result holds the reason the delete failed and is returned as 403.
            var result = await this.supportQueueService.DeleteSupportQueue(id);
            if (result != null)
            {
                return this.Content(HttpStatusCode.Forbidden, result);
            }

            return this.Ok();
        }
    }
}
