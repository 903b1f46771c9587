/*
 * Request shape pairing a tool name with its context entries.
 */
namespace Dratavo.DorriRo.Service.ModelContextProtocol.RestApi.Models;

public class McpExecuteRequest
{
    public required string ToolName { get; set; }
    public required Dictionary<string, object> Context { get; set; } = [];
}
