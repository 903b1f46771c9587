/*
 * Pairs a file name with its required content stream; Hash is optional.
 */
namespace Dratavo.DorriRo.Service.Ticket.Model;

public record Attachment
{
    public required string FileName { get; init; }
    public required Stream FileStream { get; init; }
    public string Hash { get; init; }
}
