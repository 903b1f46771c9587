namespace Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface
{
    /// <summary>
    /// A stored snapshot row; the columns are those of SnapshotDataColumns.
    /// </summary>
    public class SnapshotData
    {
        public int? SnapshotId { get; set; }

        public string DeviceId { get; set; }

        public string Kind { get; set; }

        public string Family { get; set; }

        public string McDeviceId { get; set; }

        public int? McConnectionId { get; set; }

        public DateTime SnapshotDate { get; set; }

        public bool IsSaved { get; set; }

        public Guid SnapshotPublicId { get; set; }
    }

    /// <summary>
    /// A stored section of a snapshot, its data as JSON.
    /// </summary>
    public class SnapshotSectionsData
    {
        public int SnapshotId { get; set; }

        public string DataKey { get; set; }

        public string Data { get; set; }
    }
}
