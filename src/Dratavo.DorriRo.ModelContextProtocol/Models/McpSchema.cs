namespace Dratavo.DorriRo.ModelContextProtocol.Models;

/// <summary>
/// Describes an object a tool takes or returns: its properties by name and the required ones.
/// Nested schemas carry the name other properties use as their type.
/// </summary>
public class McpSchema
{
    public string Name { get; set; }

    public Dictionary<string, McpSchemaProperty> Properties { get; } = [];

    public IReadOnlyList<string> Required { get; set; } = [];
}
