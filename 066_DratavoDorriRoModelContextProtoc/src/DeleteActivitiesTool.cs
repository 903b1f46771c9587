/*
 * Exposes activity deletion as a tool. ExecuteAsync takes the workbench ID and the activity ID
 * list from the context and hands them, with the caller's identity, to DeleteExternalActivities,
 * returning the service result wrapped as success.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ModelContextProtocol.Models;
namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class DeleteActivitiesTool(IPublicWorkbenchService workbenchService) : IMcpTool
{
    public string Name => "delete_activities";

    public string Description => "Delete activities given workbenchId and activityIds";

    public McpToolType ToolType => McpToolType.Query;

    public McpSchema InputSchema => new()
    {
        Properties = { ["workbenchId"] = new() { Type = "guid", Description = "ID of the workbench" }, ["activityIds"] = new() { Type = "array<guid>", Description = "List of activity IDs" }, },
        Required = ["workbenchId", "activityIds"],
    };

    public IEnumerable<McpSchema>? NestedSchemas => null;

    public McpSchema? OutputSchema => null;

    public async Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity)
    {
        var workbenchId = ctx.Get<Guid>("workbenchId");
        var activityIds = ctx.Get<IReadOnlyCollection<Guid>>("activityIds");
        // This call takes the activity IDs before the workbench ID, the reverse of the other
        // workbench service calls, so keep this argument order when editing.
        var result = await workbenchService.DeleteExternalActivities(identity, activityIds, workbenchId);
        return McpToolResult.SuccessResult(result);
    }
}
