/*
 * Carries the per-room participant limit that RoomSettingsService produces.
 */
namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations
{
    public class RoomSettings
    {
        public int ParticipantLimitPerRoom { get; set; }
    }
}
