using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService;

/// <summary>
/// Options bound for the agent service; ServerId comes from the "landanix_instance_id" setting.
/// </summary>
public record AgentServiceConfiguration
{
    [ExcludeFromCodeCoverage(Justification = "Line coverage for field initializer lines seems to be wrongly calculated by Coverlet. The issue is under investigation.")]
    public int ServerId { get; set; }
}
