/*
 * Reads and writes the current user's preferences through the configuration provider and keeps a
 * per-user copy in memory for fifty minutes. GetMellerexUserPreferences and
 * UpdateMellerexUserPreferences both need a current user id, and both write the cache on every
 * call. The update also hands the saved flags to EventDispatcher, which notifies the user's
 * connections and other servers. GetCachedUserPreferences reads only the cache and never stored
 * configuration.
 */
using Dratavo.HelpDesk.Framework.Client.Mellerex.Models;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.Mellerex.Integration.Common;
using Dratavo.Mellerex.Integration.Xds.Utils;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.User;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    public class XdsParticipantPreferenceService : IParticipantPreferenceService
    {
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IMemoryCacheWrapper _memoryCache;
        private readonly TimeSpan _userPreferenceCacheDuration;
        /// <summary>
        /// A key is UserPreference_ followed by the GUID in its default hyphenated form, and the
        /// get and set cache methods share this format.
        /// </summary>
        private const string UserPreferenceCacheKeyPrefix = "UserPreference_";
        
        public XdsParticipantPreferenceService(IConfigurationProvider configurationProvider, IEventDispatcher eventDispatcher, IMemoryCacheWrapper memoryCache)
        {
            _configurationProvider = configurationProvider;
            _eventDispatcher = eventDispatcher;
            _memoryCache = memoryCache;
            _userPreferenceCacheDuration = TimeSpan.FromMinutes(50);
        }
        public async Task<ParticipantPreference> GetMellerexUserPreferences()
        {
            var userId = _configurationProvider.UserInfoPublicId;
            if(!userId.HasValue)
            {
                throw new InvalidOperationException("Called method without an user identity");
            }
            // Stored settings are converted to the participant model and cached, so every read
            // refreshes the cached copy.
            var config = _configurationProvider.ReadConfiguration<MellerexUserPreference>().ToEntity();
            await SetCachedUserPreference(_configurationProvider.UserInfoPublicId.Value, config);
            return config;
        }

        public async Task<ParticipantPreference> UpdateMellerexUserPreferences(ParticipantPreference participantPreference)
        {
            var userId = _configurationProvider.UserInfoPublicId;
            if(!userId.HasValue)
            {
                throw new InvalidOperationException("Called method without an user identity");
            }
            // The settings are saved first. The cache then receives the caller's object, while the
            // event carries the flags from the returned setting.
            var setting = _configurationProvider.UpdateConfiguration(participantPreference.ToContract());
            await SetCachedUserPreference(userId.Value, participantPreference);
            // If this dispatch fails, the exception surfaces after the save and the cache write
            // have already happened.
            await _eventDispatcher.SendUserPreferenceChangeEvent(userId.Value, new UserPreferenceChangedEvent
            {
                MuteSupportRequestNotifications = setting.MuteSupportRequestNotifications,
                RemoveRcSessionOnBrowserClosure = setting.RemoveRcSessionOnBrowserClosure,
                SupportRequestDynamicUpdate = setting.SupportRequestDynamicUpdate
            });
            return participantPreference;
        }

        public Task<ParticipantPreference?> GetCachedUserPreferences(Guid userId)
        {
            // On a miss or an expired entry this returns whatever Get gives for an absent key;
            // there is no fallback to stored configuration.
            return Task.FromResult(_memoryCache.Get<ParticipantPreference>(FormatKey(userId)));
        }

        public async Task SetCachedUserPreference(Guid userId, ParticipantPreference userPreference)
        {
            await _memoryCache.Set(FormatKey(userId), userPreference, _userPreferenceCacheDuration);
        }

        static string FormatKey(Guid userId) => $"{UserPreferenceCacheKeyPrefix}{userId}";
    }
}
