namespace Dratavo.DorriRo.ModelContextProtocol.Models;

/// <summary>
/// The kind of an MCP tool.
/// </summary>
public enum McpToolType
{
    Read,
    Query,
}
