namespace Dratavo.Mellerex.RoomService.Common.Configurations
{
    public class RoomSettings
    {
        public int ParticipantLimitPerRoom { get; set; }
    }
}
