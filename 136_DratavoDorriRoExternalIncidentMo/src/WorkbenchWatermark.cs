/*
 * Pairs a ticket id with an int watermark, both required at initialization.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model;

public record WorkbenchWatermark
{
    public required int TicketId { get; init; }

    public required int Watermark { get; init; }
}
