/*
 * Loads room settings from a settings provider on the first request and keeps them for later
 * calls. The first call searches for keys under the "RoomConfig." prefix and parses
 * "RoomConfig.ParticipantLimitPerRoom" as an integer. If that key is missing, or its value is not
 * an integer, the limit falls back to 3.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations
{
    public class RoomSettingsService : IRoomSettingsService
    {
        private readonly ISettingsDataProvider _settingsDataProvider;
        /// <summary>
        /// Stays null until a load completes; every later call returns this same instance without
        /// asking the provider again.
        /// </summary>
        private RoomSettings _settings;

        public RoomSettingsService(ISettingsDataProvider settingsDataProvider)
        {
            _settingsDataProvider = settingsDataProvider;
        }

        public async Task<RoomSettings> GetSettings(CancellationToken cancellationToken)
        {
            if (_settings == null)
            {
                var settings = await _settingsDataProvider.SearchByName("RoomConfig.", cancellationToken);
                var participantLimitPerRoom = settings.TryGetValue("RoomConfig.ParticipantLimitPerRoom", out string value) &&
                                              int.TryParse(value, out int participantLimitPerRoomValue)
                    ? participantLimitPerRoomValue
                    : 3;
                _settings = new RoomSettings
                {
                    ParticipantLimitPerRoom = participantLimitPerRoom
                };
            }

            return _settings;
        }
    }
}
