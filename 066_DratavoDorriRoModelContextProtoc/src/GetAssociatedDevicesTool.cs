/*
 * Exposes a read tool that lists the external devices linked to one workbench, optionally narrowed
 * to given MobiControl device IDs. It passes the context arguments and the caller's identity
 * straight to the workbench service.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ModelContextProtocol.Models;

namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class GetAssociatedDevicesTool(IPublicWorkbenchService workbenchService) : IMcpTool
{
    private readonly IPublicWorkbenchService _workbenchService = workbenchService;

    public string Name => "get_associated_devices";
    public string Description => "Get associate devices given workbenchId and optionally mcDeviceIds";
    public McpToolType ToolType => McpToolType.Read;

    public McpSchema InputSchema => new()
    {
        Properties =
        {
            ["workbenchId"] = new McpSchemaProperty { Type = "guid", Description = "ID of the workbench" },
            ["mcDeviceIds"] = new McpSchemaProperty { Type = "array<string>", Description = "List of MobiControl devices IDs" },
        },
        Required = ["workbenchId"]
    };

    public IEnumerable<McpSchema> NestedSchemas => null;

    public McpSchema OutputSchema => null;

    public async Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity)
    {
        var workbenchId = ctx.Get<Guid>("workbenchId");
        var setSynced = ctx.TryGetBool("setSynced");
        // The result of TryGet is ignored, so an absent mcDeviceIds is passed on as whatever
        // TryGet leaves in deviceIds.
        ctx.TryGet<IReadOnlyCollection<string>>("mcDeviceIds", out var deviceIds);

        // setSynced is not in InputSchema but is forwarded when present; otherwise the overload
        // without it applies the service's own default.
        var result = setSynced.HasValue
            ? await _workbenchService.GetExternalDevices(identity, workbenchId, deviceIds, setSynced.Value)
            : await _workbenchService.GetExternalDevices(identity, workbenchId, deviceIds);
        return McpToolResult.SuccessResult(result);
    }
}
