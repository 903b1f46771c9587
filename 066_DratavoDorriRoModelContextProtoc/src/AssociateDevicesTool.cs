/*
 * Exposes device association on the workbench service as a named tool. ExecuteAsync reads the
 * workbench ID and the device ID list from the call context and forwards them, with the caller's
 * identity, to AssociateExternalDevices, then wraps the returned value as a success result. Each
 * read of InputSchema builds a new schema object.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ModelContextProtocol.Models;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class AssociateDevicesTool(IPublicWorkbenchService workbenchService) : IMcpTool
{
    public string Name => "associate_devices";

    public string Description => "Associate devices given workbenchId";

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
        var setSynced = ctx.TryGetBool("setSynced");
        var mcDeviceIds = ctx.Get<IReadOnlyCollection<string>>("mcDeviceIds");

        // setSynced does not appear in InputSchema, so callers that omit it get true. Only an
        // explicit setSynced=false reaches the service as false.
        var result = setSynced.HasValue
            ? await workbenchService.AssociateExternalDevices(identity, workbenchId, mcDeviceIds, setSynced.Value)
            : await workbenchService.AssociateExternalDevices(identity, workbenchId, mcDeviceIds, true);
        return McpToolResult.SuccessResult(result);
    }
}
