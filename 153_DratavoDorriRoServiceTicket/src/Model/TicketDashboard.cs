/*
 * Shapes the ticket dashboard payload for JSON via Newtonsoft attributes, giving each property a
 * short camelCase name such as dashAssignee or dashTable. The dashboard holds three charts that
 * share the generic ChartWrapper, one each for assignees, platforms and table rows, plus a bare
 * list of counts. The nested classes are plain property bags, with no validation or derived
 * values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.DorriRo.Service.Contracts.Ticket;

namespace Dratavo.DorriRo.Service.Ticket.Model
{
    public class TicketDashboard
    {
        [JsonProperty("dashAssignee")]
        public ChartWrapper<AssigneeResult> DashboardAssignees { get; set; }

        [JsonProperty("dashCount")]
        public CountData DashboardCount { get; set; }

        [JsonProperty("dashPlatform")]
        public ChartWrapper<PlatformResult> DashboardPlatforms { get; set; }

        [JsonProperty("dashTable")]
        public ChartWrapper<TicketResult> DashboardTable { get; set; }

        /// <summary>
        /// Reused for assignee, platform and table charts; Total is a separate setter, and nothing
        /// here keeps it equal to the number of Results.
        /// </summary>
        public class ChartWrapper<T>
        {
            [JsonProperty("results")]
            public IEnumerable<T> Results { get; set; }

            [JsonProperty("total")]
            public int Total { get; set; }
        }

        public class AssigneeResult
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("value")]
            public int Value { get; set; }
        }

        /// <summary>
        /// Counts are an unlabelled sequence of ints, so their meaning depends only on their
        /// position in the list.
        /// </summary>
        public class CountData
        {
            [JsonProperty("results")]
            public IEnumerable<int> Results { get; set; }
        }

        public class PlatformResult
        {
            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("value")]
            public int Value { get; set; }
        }

        public class TicketResult
        {
            [JsonProperty("ticketId")]
            public int TicketId { get; set; }

            /// <summary>
            /// Nullable, so a ticket with no reporter id is written as JSON null under Newtonsoft's
            /// default null handling.
            /// </summary>
            [JsonProperty("reporterId")]
            public Guid? ReporterId { get; set; }

            [JsonProperty("reporterName")]
            public string ReporterName { get; set; }

            [JsonProperty("assignee")]
            public string Assignee { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("groupId")]
            public int GroupId { get; set; }

            [JsonProperty("groupName")]
            public string GroupName { get; set; }

            [JsonProperty("shortGroupName")]
            public string ShortGroupName { get; set; }

            /// <summary>
            /// Under Newtonsoft defaults both dates are written in ISO 8601 form, and DueDate may
            /// be null.
            /// </summary>
            [JsonProperty("creationDate")]
            public DateTime CreationDate { get; set; }

            [JsonProperty("updateDate")]
            public DateTime UpdateDate { get; set; }

            [JsonProperty("status")]
            public string Status { get; set; }

            [JsonProperty("priority")]
            public string Priority { get; set; }

            [JsonProperty("dueDate")]
            public DateTime? DueDate { get; set; }

            [JsonProperty("tags")]
            public IEnumerable<TagModel> Tags { get; set; }
        }
    }
}
