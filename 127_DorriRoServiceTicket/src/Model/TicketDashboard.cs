/*
 * Describes the JSON shape of a ticket dashboard payload with four optional sections, each mapped
 * to a short JSON name through Newtonsoft's JsonProperty. The assignee, platform and table
 * sections share the generic ChartWrapper, which pairs a result list with a total. The count
 * section is a bare list of integers. The nested classes give the row shapes for each section.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace DorriRo.Service.Ticket.Model;

public class TicketDashboard
{
    [JsonProperty("dashAssignee")]
    public ChartWrapper<AssigneeResult>? DashboardAssignees { get; set; }

    [JsonProperty("dashCount")]
    public CountData? DashboardCount { get; set; }

    [JsonProperty("dashPlatform")]
    public ChartWrapper<PlatformResult>? DashboardPlatforms { get; set; }

    [JsonProperty("dashTable")]
    public ChartWrapper<TicketResult>? DashboardTable { get; set; }

    /// <summary>
    /// Total is set on its own and is not computed from Results, so the two can disagree; a missing
    /// "total" deserializes as 0.
    /// </summary>
    public class ChartWrapper<T>
    {
        [JsonProperty("results")]
        public IEnumerable<T>? Results { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }
    }

    /// <summary>
    /// Name and Key are separate nullable strings, and Value is a non-nullable count that defaults
    /// to 0 when absent.
    /// </summary>
    public class AssigneeResult
    {
        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("key")]
        public string? Key { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }

    public class CountData
    {
        [JsonProperty("results")]
        public IEnumerable<int>? Results { get; set; }
    }

    public class PlatformResult
    {
        [JsonProperty("key")]
        public string? Key { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }

    public class TicketResult
    {
        [JsonProperty("ticketId")]
        public int TicketId { get; set; }

        [JsonProperty("reporterId")]
        public Guid? ReporterId { get; set; }

        [JsonProperty("reporterName")]
        public string? ReporterName { get; set; }

        [JsonProperty("assignee")]
        public string? Assignee { get; set; }

        [JsonProperty("title")]
        public string? Title { get; set; }

        [JsonProperty("groupId")]
        public int GroupId { get; set; }

        [JsonProperty("groupName")]
        public string? GroupName { get; set; }

        [JsonProperty("shortGroupName")]
        public string? ShortGroupName { get; set; }

        /// <summary>
        /// CreationDate and UpdateDate are non-nullable, so a missing field becomes DateTime's
        /// default value, while DueDate stays null.
        /// </summary>
        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("updateDate")]
        public DateTime UpdateDate { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("priority")]
        public string? Priority { get; set; }

        [JsonProperty("dueDate")]
        public DateTime? DueDate { get; set; }

        [JsonProperty("tags")]
        public IEnumerable<TagModel>? Tags { get; set; }
    }
}
