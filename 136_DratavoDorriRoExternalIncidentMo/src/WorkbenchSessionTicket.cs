namespace Dratavo.DorriRo.ExternalIncident.Model;

public record WorkbenchSessionTicket
{
    /// <summary>
    /// Unique identifier of the session in DorriRo.
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Instance ID of the external system in DorriRo
    /// </summary>
    public required Guid ReferenceId { get; init; }

    /// <summary>
    /// Returned external Session ID
    /// </summary>
    public required string ExternalSessionId { get; init; }
        
    /// <summary>
    /// Unique identifier of the support ticket
    /// </summary>
    public required int TicketId { get; init; }
    /// <summary>
    /// Unique identifier of the external user
    /// </summary>
    public required string ExternalUserId { get; init; }

    /// <summary>
    /// DorriRo user id representing the external user
    /// </summary>
    public required Guid UserId { get; init; }
    
    /// <summary>
    /// Unique identifier of the external ticket
    /// </summary>
    public required string ExternalTicketId { get; init; }
    
    /// <summary>
    /// Ticket Group ID
    /// </summary>
    public required int TicketGroup { get; init; }
    
    /// <summary>
    /// Watermark of the external incidents
    /// </summary>
    public required int ExternalWatermark { get; init; }
}
