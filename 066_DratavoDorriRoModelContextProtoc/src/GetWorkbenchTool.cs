/*
 * Exposes a read tool that fetches one workbench's data for the caller. ExecuteAsync reads the
 * required workbenchId and an optional setSynced flag, calls the workbench service in normal sync
 * mode and wraps the returned WorkbenchData in a success result.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ModelContextProtocol.Models;

namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class GetWorkbenchTool(IPublicWorkbenchService workbenchService) : IMcpTool
{
    private readonly IPublicWorkbenchService _workbenchService = workbenchService;

    public string Name => "get_workbench";
    public string Description => "Get workbench given workbenchId";
    public McpToolType ToolType => McpToolType.Read;

    public McpSchema InputSchema => new()
    {
        Properties =
        {
            ["workbenchId"] = new McpSchemaProperty { Type = "guid", Description = "ID of the workbench" },
            ["setSynced"] = new McpSchemaProperty { Type = "bool", Description = "Optional. Defaults to true." },
        },
        Required = ["workbenchId"]
    };

    public IEnumerable<McpSchema> NestedSchemas => null;

    public McpSchema OutputSchema => null;

    public async Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity)
    {
        var workbenchId = ctx.Get<Guid>("workbenchId");
        var setSynced = ctx.TryGetBool("setSynced");

        WorkbenchData result;
        // A supplied setSynced is forwarded only in this branch. When it is absent the shorter
        // overload runs, so the schema's stated default of true rests on the service, not on this
        // code.
        if (setSynced.HasValue)
        {
            result = await _workbenchService.GetWorkbenchData(workbenchId, identity, SyncMode.Normal, null, setSynced.Value);
        }
        else
        {
            result = await _workbenchService.GetWorkbenchData(workbenchId, identity, SyncMode.Normal, null);
        }

        return McpToolResult.SuccessResult(result);
    }
}
