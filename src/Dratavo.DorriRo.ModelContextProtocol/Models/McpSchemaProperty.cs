namespace Dratavo.DorriRo.ModelContextProtocol.Models;

/// <summary>
/// One property of an <see cref="McpSchema"/>: its type name (e.g. "guid", "array&lt;string&gt;" or
/// the name of a nested schema) and its description.
/// </summary>
public class McpSchemaProperty
{
    public string Type { get; set; }

    public string Description { get; set; }
}
