using System;
using Dratavo.DorriRo.Service.Contracts.Insight;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// A report as stored: its definition is the JSON text of an <see cref="OIReportDefinition"/>.
    /// </summary>
    public record ReportDBModel
    {
        public ReportDBModel()
        {
        }

        public ReportDBModel(int id, string description, string definition, string name, string shortLink, int? profileId, ProfileType? profileTypeId,
            string baselineId, string connectionName, string osId, ReportType reportType, DateTime? createdOn, DateTime? updatedOn,
            Guid createdBy, string createdByName, Guid? updatedBy, string updatedByName)
        {
            Id = id;
            Description = description;
            Definition = definition;
            Name = name;
            ShortLink = shortLink;
            ProfileId = profileId;
            ProfileTypeId = profileTypeId;
            BaselineId = baselineId;
            ConnectionName = connectionName;
            OsId = osId;
            ReportType = reportType;
            CreatedOn = createdOn;
            UpdatedOn = updatedOn;
            CreatedBy = createdBy;
            CreatedByName = createdByName;
            UpdatedBy = updatedBy;
            UpdatedByName = updatedByName;
        }

        public int Id { get; init; }

        public string Description { get; init; }

        public string Definition { get; init; }

        public string Name { get; init; }

        public string ShortLink { get; init; }

        public int? ProfileId { get; init; }

        public ProfileType? ProfileTypeId { get; init; }

        public ProfileType? ProfileType { get; init; }

        public string ProfileName { get; init; }

        public string BaselineId { get; init; }

        public string ConnectionName { get; init; }

        public string OsId { get; init; }

        public ReportType ReportType { get; init; }

        public DateTime? CreatedOn { get; init; }

        public DateTime? UpdatedOn { get; init; }

        public Guid CreatedBy { get; init; }

        public string CreatedByName { get; init; }

        public Guid? UpdatedBy { get; init; }

        public string UpdatedByName { get; init; }

        public int ActiveSchedules { get; init; }
    }
}
