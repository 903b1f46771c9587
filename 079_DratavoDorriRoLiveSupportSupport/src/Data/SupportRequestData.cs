using System;
using System.Security.Cryptography;
using System.Text;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data
{
    /// <summary>
    /// A support request row as the SupportRequest_* procedures return it. Times are UTC.
    /// </summary>
    public class SupportRequestData
    {
        public int Id { get; set; }
        public string PubId { get; set; }
        public int QueueId { get; set; }
        public string QueueName { get; set; }
        public SupportRequestType Type { get; set; }
        public SupportRequestStatus Status { get; set; }
        public string DevId { get; set; }
        public string DevName { get; set; }
        public Guid? TechId { get; set; }
        public string TechName { get; set; }
        public Guid? RoomId { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? AssignmentTime { get; set; }
        public DateTime? EndTime { get; set; }
        public long? ResolutionTimeMs { get; set; }
        public DateTime? AutoAssignmentTime { get; set; }

        /// <summary>
        /// JSON of <see cref="SupportRequestExtras"/>.
        /// </summary>
        public string Extras { get; set; }

        /// <summary>
        /// Times become Unix milliseconds; the OS id is read from the extras.
        /// </summary>
        public SupportRequest ToModel()
        {
            JsonHelper.TryDeserialize(Extras, out SupportRequestExtras extras);

            return new SupportRequest
            {
                Id = Id,
                PubId = PubId,
                QueueId = QueueId,
                QueueName = QueueName,
                Type = Type,
                Status = Status,
                DevId = DevId,
                DevName = DevName,
                TechId = TechId,
                TechName = TechName,
                RoomId = RoomId,
                CreationTime = ToUnixTimeMilliseconds(CreationTime),
                AssignmentTime = ToUnixTimeMilliseconds(AssignmentTime),
                EndTime = ToUnixTimeMilliseconds(EndTime),
                ResTimeMs = ResolutionTimeMs,
                AutoAssignmentTime = ToUnixTimeMilliseconds(AutoAssignmentTime),
                OsId = extras?.OsId
            };
        }

        /// <summary>
        /// A hash of every column, so a dashboard row counts as changed when any value changes.
        /// </summary>
        public Guid GetHash()
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(JsonHelper.Serialize(this))));
        }

        private static long? ToUnixTimeMilliseconds(DateTime? time)
        {
            return time.HasValue ? new DateTimeOffset(DateTime.SpecifyKind(time.Value, DateTimeKind.Utc)).ToUnixTimeMilliseconds() : null;
        }
    }
}
