namespace Dratavo.DorriRo.ModelContextProtocol.Models;

/// <summary>
/// The outcome of a tool run, returned as the JSON-RPC result.
/// </summary>
public class McpToolResult
{
    public bool Success { get; init; }

    public object Data { get; init; }

    public static McpToolResult SuccessResult(object data) => new() { Success = true, Data = data };
}
