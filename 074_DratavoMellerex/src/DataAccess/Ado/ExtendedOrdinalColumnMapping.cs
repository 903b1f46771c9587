/*
 * Holds one integer per result column, so that column positions can be looked up by name once and
 * then reused for every row of a result set that combines room fields with a participant id.
 */
namespace Dratavo.Mellerex.DataAccess.Ado
{
    internal class ExtendedOrdinalColumnMapping
    {
        public int Id;
        public int Name;
        public int RoomType;
        public int IsP2P;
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
