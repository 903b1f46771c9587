/*
 * Groups integer fields named after room columns plus a participant column, shaped like the
 * providers' mappings that store SqlDataReader.GetOrdinal column positions.
 */
namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    internal class ExtendedOrdinalColumnMapping
    {
        public int Id;
        public int Name;
        public int RoomType;
        public int OwnerId;
        public int CreationTime;
        public int ActivityTime;
        public int RoomProfileId;
        public int CallProfileId;
        public int ChatProfileId;
        public int SupportChannel;
        public int ParticipantId;
    }
}
