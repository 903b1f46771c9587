/*
 * Exposes workbench export as a tool. ExecuteAsync reads the required workbench ID and an optional
 * sync mode, then passes both, with the caller's identity, to ExportExternalWorkbench and wraps
 * the result as success.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ModelContextProtocol.Models;
namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class ExportTool(IPublicWorkbenchService workbenchService) : IMcpTool
{
    public string Name => "export_workbench";

    public string Description => "Export workbench data given workbenchId";

    public McpToolType ToolType => McpToolType.Query;

    public McpSchema InputSchema => new()
    {
        Properties = { ["workbenchId"] = new() { Type = "guid", Description = "ID of the workbench" }, ["syncMode"] = new() { Type = "string", Description = "Optional. One of: DeltaSync, FullSync. Defaults to DeltaSync." }, },
        Required = ["workbenchId"],
    };

    public IEnumerable<McpSchema>? NestedSchemas => null;

    public McpSchema? OutputSchema => null;

    public async Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity)
    {
        var workbenchId = ctx.Get<Guid>("workbenchId");
        // If syncMode is absent or TryGet cannot turn it into a SyncMode, the call uses DeltaSync.
        // For example, omitting syncMode sends DeltaSync, while a value TryGet does convert, such
        // as FullSync, is passed through.
        var syncMode = ctx.TryGet<SyncMode>("syncMode", out var parsedSyncMode) ? parsedSyncMode : SyncMode.DeltaSync;
        var result = await workbenchService.ExportExternalWorkbench(identity, workbenchId, syncMode);
        return McpToolResult.SuccessResult(result);
    }
}
