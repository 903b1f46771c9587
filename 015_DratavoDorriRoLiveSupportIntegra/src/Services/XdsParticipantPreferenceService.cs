/*
 * Stores and caches per-user chat preferences. Get and Update read and write preferences for the
 * current user through the configuration provider, and throw InvalidOperationException when there
 * is no user identity. Both also refresh an in-memory copy keyed by user Guid for 50 minutes.
 * Update then announces the change through the event dispatcher. The cache accessors accept any
 * user id, and these are the methods UserPreferenceEventListener calls to apply changes made on
 * other servers.
 */
using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Models;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Utils;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    public class XdsParticipantPreferenceService : IParticipantPreferenceService
    {
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IMemoryCacheWrapper _memoryCache;
        /// <summary>
        /// Fixed at 50 minutes for every entry written by SetCachedUserPreference.
        /// </summary>
        private readonly TimeSpan _cacheExpireTime;

        /// <summary>
        /// Formatting a Guid yields its hyphenated form, for example
        /// UserPreference_0f8fad5b-d9cb-469f-a165-70867728950e.
        /// </summary>
        private const string UserPreferenceCacheTemplate = "UserPreference_{0}";

        public XdsParticipantPreferenceService(IConfigurationProvider configurationProvider, IEventDispatcher eventDispatcher, IMemoryCacheWrapper memoryCache)
        {
            _configurationProvider = configurationProvider;
            _eventDispatcher = eventDispatcher;
            _memoryCache = memoryCache;
            _cacheExpireTime = TimeSpan.FromMinutes(50);
        }

        /// <inheritdoc />
        public async Task<ParticipantPreference> GetMellerexUserPreferences()
        {
            // Fails before any configuration is read when no user identity is present.
            _ = _configurationProvider.UserInfoPublicId ?? throw new InvalidOperationException("Called method without an user identity");
            // Each read also refreshes the cache, so later GetCachedUserPreferences calls for this
            // user return what was just read.
            var config = _configurationProvider.ReadConfiguration<MellerexUserPreference>().ToEntity();
            await SetCachedUserPreference(_configurationProvider.UserInfoPublicId.Value, config);

            return config;
        }

        /// <inheritdoc />
        public async Task<ParticipantPreference> UpdateMellerexUserPreferences(ParticipantPreference participantPreference)
        {
            var userPublicId = _configurationProvider.UserInfoPublicId ?? throw new InvalidOperationException("Called method without an user identity");
            // The event below is built from the values UpdateConfiguration returns. The cache and
            // the return value use the argument as passed.
            var setting = _configurationProvider.UpdateConfiguration(participantPreference.ToContract());
            // Configuration is written, then the cache, then the event is dispatched. The
            // dispatcher silently skips unknown participants, but the first two steps still apply.
            await SetCachedUserPreference(userPublicId, participantPreference);
            await _eventDispatcher.SendUserPreferenceChangeEvent(userPublicId, new UserPreferenceChangedEvent
            {
                MuteSupportRequestNotifications = setting.MuteSupportRequestNotifications,
                RemoveRcSessionOnBrowserClosure = setting.RemoveRcSessionOnBrowserClosure,
                SupportRequestDynamicUpdate = setting.SupportRequestDynamicUpdate
            });

            return participantPreference;
        }

        /// <inheritdoc />
        public Task<ParticipantPreference> GetCachedUserPreferences(Guid userId)
        {
            // Reads only the cache. A miss does not fall back to the configuration provider.
            return Task.FromResult(_memoryCache.GetValue<ParticipantPreference>(CacheKey(userId)));
        }

        /// <inheritdoc />
        public async Task SetCachedUserPreference(Guid userId, ParticipantPreference userPreference)
        {
            await _memoryCache.SetValue(CacheKey(userId), userPreference, _cacheExpireTime);
        }

        /// <summary>
        /// Constructs a cache key for a user's preferences.
        /// </summary>
        /// <param name="userId">The unique identifier of the user.</param>
        /// <returns>A string representing the cache key for the user's preferences.</returns>
        private static string CacheKey(Guid userId) => string.Format(UserPreferenceCacheTemplate, userId);
    }
}
