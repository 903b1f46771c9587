/*
 * Indexing progress for one search server; the percentages and elapsed time are computed again on
 * every read.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Search
{
    public class SearchEngineStatus
    {
        /// <summary>
        /// IgnoreDataMember keeps ServerId out of data-contract serialization, leaving ServerName
        /// to identify the server.
        /// </summary>
        [IgnoreDataMember]
        public int ServerId { get; set; }

        public string ServerName { get; set; }

        public SyncStatus Status { get; set; }

        public System.DateTime StartDate { get; set; }

        public System.DateTime? EndDate { get; set; }

        public int TotalCount { get; set; }

        public int ProcessedCount { get; set; }

        public int OutOfSyncCount { get; set; }

        /// <summary>
        /// Percentage of items in sync: TotalCount 200 with OutOfSyncCount 10 gives 190 / 200 * 100
        /// = 95; a zero total yields 0 instead of dividing by zero.
        /// </summary>
        public double IndexIntegrity => TotalCount != 0D ? ((double)(TotalCount - OutOfSyncCount) / TotalCount) * 100 : 0D;

        public double ProcessPercentage => TotalCount != 0D ? ((double)ProcessedCount / TotalCount) * 100 : 0D;

        /// <summary>
        /// While EndDate is null this measures up to the current UTC time, so the value grows on
        /// each read.
        /// </summary>
        public double ElapsedSeconds => (EndDate ?? System.DateTime.UtcNow).Subtract(StartDate).TotalSeconds;
    }
}
