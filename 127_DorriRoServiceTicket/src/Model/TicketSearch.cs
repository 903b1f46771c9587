/*
 * Flat search record for a ticket, keyed by camelCase JSON names. Its string properties start as
 * null! only to satisfy nullable analysis, so they stay null until they are assigned or
 * deserialized.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace DorriRo.Service.Ticket.Model;

public class TicketSearch
{
    [JsonProperty("ticketId")]
    public int TicketId { get; set; }

    [JsonProperty("reporterId")]
    public Guid ReporterId { get; set; }

    [JsonProperty("groupId")]
    public int GroupId { get; set; }

    [JsonProperty("subject")]
    public string Subject { get; set; } = null!;

    [JsonProperty("description")]
    public string Description { get; set; } = null!;

    [JsonProperty("prefixedId")]
    public string PrefixedId { get; set; } = null!;

    [JsonProperty("status")]
    public string Status { get; set; } = null!;

    [JsonProperty("priority")]
    public string Priority { get; set; } = null!;
}
