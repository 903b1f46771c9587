/*
 * Describes one ticket hit returned by SearchTicketsForLink, serialized with camelCase JSON names.
 * Unlike the dashboard's TicketResult, ReporterId here is non-nullable, so a GUID value is always
 * written.
 */
using System;
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Ticket.Model
{
    public class TicketSearch
    {
        [JsonProperty("ticketId")]
        public int TicketId { get; set; }

        [JsonProperty("reporterId")]
        public Guid ReporterId { get; set; }

        [JsonProperty("groupId")]
        public int GroupId { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("prefixedId")]
        public string PrefixedId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }
    }
}
