/*
 * Exposes device disassociation as a tool. ExecuteAsync reads the workbench ID and the device ID
 * list from the context and forwards both, with the caller's identity, to
 * DisassociateExternalDevices, returning the result wrapped as success.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ModelContextProtocol.Models;
namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class DisassociateDevicesTool(IPublicWorkbenchService workbenchService) : IMcpTool
{
    public string Name => "disassociate_devices";

    public string Description => "Disassociate devices given workbenchId and mcDeviceIds";

    public McpToolType ToolType => McpToolType.Query;

    public McpSchema InputSchema => new()
    {
        Properties = { ["workbenchId"] = new() { Type = "guid", Description = "ID of the workbench" }, ["mcDeviceIds"] = new() { Type = "array<string>", Description = "List of MobiControl devices IDs" }, },
        Required = ["workbenchId", "mcDeviceIds"],
    };

    public IEnumerable<McpSchema>? NestedSchemas => null;

    public McpSchema? OutputSchema => null;

    public async Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity)
    {
        var workbenchId = ctx.Get<Guid>("workbenchId");
        var mcDeviceIds = ctx.Get<IReadOnlyCollection<string>>("mcDeviceIds");

        // Unlike the associate tool, this tool reads no setSynced flag. The service call receives
        // only identity, workbench ID and device IDs.
        var result = await workbenchService.DisassociateExternalDevices(identity, workbenchId, mcDeviceIds);
        return McpToolResult.SuccessResult(result);
    }
}
