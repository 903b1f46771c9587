/*
 * Pairs a required action Type with an optional Target.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.ExternalIncident.Model;

public record LaunchAction
{
    public string Target { get; set; }

    public required string Type { get; set; }
}
