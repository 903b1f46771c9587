/*
 * Describes one external session request: the user, the ticket, the devices and the workbench
 * action to run. Every required member must be given in the object initializer, while the ticket
 * name, ticket id and action parameter may stay unset.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model;

public record ExternalSessionDetails
{
    public required string ExternalSessionId { get; set; }
    public required int ExternalWatermark { get; set; }
    public required string ExternalUserId { get; set; }
    public string ExternalTicketName { get; set; }
    public string ExternalTicketId { get; set; }
    public required int UserAccessLevel { get; set; }
    public required IReadOnlyCollection<string> AssociatedDevices { get; set; }
    public required WorkbenchActionType Action { get; set; }
    public required DateTime RequestTime { get; set; }
    public string ActionParameter { get; set; }
}
