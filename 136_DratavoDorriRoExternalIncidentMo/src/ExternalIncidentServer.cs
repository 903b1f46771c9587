using Dratavo.DorriRo.ExternalIncident.Model.Integrations;
using System;

namespace Dratavo.DorriRo.ExternalIncident.Model;
/// <summary>
/// Adds identity and type to the updatable connection fields; the reference ID is not read from the
/// database.
/// </summary>
public record ExternalIncidentServer : ExternalIncidentServerUpdatable
{
    /// <summary>
    /// Gets or sets the associated ID in the Authorization Server database.
    /// </summary>
    public int AuthorizationServerId { get; set; }

    /// <summary>
    /// Gets the reference ID.
    /// This ID does not correspond to a value from the database.
    /// </summary>
    public Guid ReferenceId { get; init; }

    /// <summary>
    /// Gets the server type.
    /// </summary>
    public required IntegrationType ServerType { get; init; }

    /// <summary>
    /// Gets or sets selected IT Service Group id.
    /// eg:ALL_GROUPS,CHANGED_GROUPS or last processed id.
    /// </summary>
    public int TicketGroup { get; set; }
}
