/*
 * Builds a launch URL for a workbench tied to an external ticket. ExecuteAsync maps the tool
 * arguments into a WorkbenchLaunchUrlRequest and asks the workbench service to create or fetch the
 * workbench over the Http integration. It then combines the returned launch ID with a baseUrl
 * taken from the context to form the final URL. Only externalTenantUrl and mcDeviceIds are
 * required; every other argument falls back to null, except reconcileMode, which falls back to
 * Full. The response also passes through the expiry, workbench ID and device reconcile result from
 * the service.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ModelContextProtocol.Models;

namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class GetWorkbenchLaunchTool(IPublicWorkbenchService workbenchService) : IMcpTool
{
    private readonly IPublicWorkbenchService _workbenchService = workbenchService;

    public string Name => "get_workbench_launch_url";

    public string Description => "Get workbench launch url given launch request";

    public McpToolType ToolType => McpToolType.Read;

    public McpSchema InputSchema => new()
    {
        Properties =
        {
            ["workbenchId"] =  new McpSchemaProperty { Type = "guid", Description = "ID of the workbench" },
            ["externalTenantUrl"] = new McpSchemaProperty { Type = "string", Description = "External tenant base URL" },
            ["externalTicketId"] = new McpSchemaProperty { Type = "string", Description = "External ticket identifier" },
            ["externalTicketName"] = new McpSchemaProperty { Type = "string", Description = "External ticket name" },
            ["externalTicketUrl"] = new McpSchemaProperty { Type = "string", Description = "External ticket URL" },
            ["mcDeviceIds"] = new McpSchemaProperty { Type = "array<string>", Description = "List of MobiControl device IDs" },
            ["reconcileMode"] = new McpSchemaProperty { Type = "string", Description = "Reconciliation mode (defaults to Full)" },
            ["actionType"] = new McpSchemaProperty { Type = "string", Description = "Action type to execute" },
            ["actionParameter"] = new McpSchemaProperty { Type = "string", Description = "Optional parameter for the action" }
        },
        Required = ["externalTenantUrl", "mcDeviceIds"]
    };

    /// <summary>
    /// Declares the DeviceReconcileResult type by name; the OutputSchema property whose Type is
    /// that same string refers to it, so the two names are kept equal to describe the three device
    /// lists.
    /// </summary>
    public IEnumerable<McpSchema> NestedSchemas =>
    [
        new()
        {
            Name = "DeviceReconcileResult",
            Properties =
            {
                ["AddedDevices"] = new McpSchemaProperty { Type = "array<string>", Description = "Devices successfully added" },
                ["DeletedDevices"] = new McpSchemaProperty { Type = "array<string>", Description = "Devices successfully deleted" },
                ["FailedDevices"] = new McpSchemaProperty { Type = "array<string>", Description = "Devices that failed reconciliation" }
            }
        }
    ];
    
    public McpSchema OutputSchema => new()
    {
        Properties =
        {
            ["ExpiresAt"] = new McpSchemaProperty { Type = "datetime", Description = "The expiration time of the launch URL" },
            ["WorkbenchId"] = new McpSchemaProperty { Type = "guid", Description = "The ID of the workbench" },
            ["LaunchUrl"] = new McpSchemaProperty { Type = "string", Description = "The launch URL for the workbench" },
            ["DeviceReconcileResult"] = new McpSchemaProperty()
            {
                Type = "DeviceReconcileResult",
                Description = "Result of device reconciliation"
            }
        },
    };

    public async Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity)
    {
        // Optional arguments go through TryGet and become null when absent, while the two required
        // ones, externalTenantUrl and mcDeviceIds, are read with Get.
        var request = new WorkbenchLaunchUrlRequest
        {
            WorkbenchId = ctx.TryGet<Guid>("workbenchId", out var wbId) ? wbId : null,
            ExternalTenantUrl = ctx.Get<string>("externalTenantUrl"),
            ExternalTicket = new CustomIncidentRef
            {
                ExternalTicketId = ctx.TryGet<string>("externalTicketId", out var extTkId) ? extTkId : null,
                ExternalTicketName = ctx.TryGet<string>("externalTicketName", out var extTkName) ? extTkName : null,
                ExternalTicketUrl = ctx.TryGet<string>("externalTicketUrl", out var extTkUrl) ? extTkUrl : null,
            },
            ReconcileConfig = new ReconcileConfig
            {
                McDeviceIds = ctx.Get<IReadOnlyCollection<string>>("mcDeviceIds"),
                Mode = ctx.TryGet<string>("reconcileMode", out var mode) ? mode : "Full",
            },
            LaunchAction = new LaunchAction
            {
                Type = ctx.TryGet<string>("actionType", out var type) ? type : null,
                Target = ctx.TryGet<string>("actionParameter", out var targ) ? targ : null
                
            }
        };

        // The service returns the launch ID, expiry, workbench ID and reconcile result that the
        // response below is built from.
        var res = await _workbenchService.ExternalCreateOrGetWorkbench(IntegrationType.Http, identity, request);
        
        // baseUrl is not part of InputSchema; it is expected in the context alongside the tool
        // arguments.
        var baseUrl = ctx.Get<string>("baseUrl");
       
        return McpToolResult.SuccessResult(new WorkbenchLaunchUrlResponse
        {
            ExpiresAt = res.ExpiresAt,
            WorkbenchId = res.WorkbenchId,
            LaunchUrl = $"{baseUrl}{"/sotixsight/externalincident/api/workbench/launch"}?launch_id={res.LaunchId}",
            DeviceReconcileResult = res.DeviceReconcileResult
        });
    }
}
