using System.Security.Claims;
using Dratavo.DorriRo.ModelContextProtocol.Models;

namespace Dratavo.DorriRo.ModelContextProtocol;

/// <summary>
/// A tool the MCP server offers: its name (the RPC method that runs it), its description and
/// schemas for the manifest, and how it runs for the calling identity.
/// </summary>
public interface IMcpTool
{
    string Name { get; }

    string Description { get; }

    McpToolType ToolType { get; }

    McpSchema InputSchema { get; }

    IEnumerable<McpSchema> NestedSchemas { get; }

    McpSchema OutputSchema { get; }

    Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity);
}
