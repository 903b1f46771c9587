/*
 * Serves participant lookups, creation, renaming and anonymization by combining a participant data
 * provider, an in-memory cache, a room service client and a messaging service. Lookups by id in
 * GetByIds and by external id go through the cache under two key families, one keyed by
 * participant id and one by external id, and each entry expires 50 minutes after it is written.
 * Every other read goes straight to the provider. A rename evicts both keys, and
 * UpdateParticipantCache overwrites them. Anonymization removes participants from rooms,
 * anonymizes them in storage and then publishes a removal event, while device-name synchronization
 * publishes a rename event.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.ParticipantService.Implementation.DataAccess;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.RoomService.Client.Interfaces;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Interfaces.Authentication;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.ParticipantService.Utils;
using System.Security.Claims;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using ParticipantType = Dratavo.Mellerex.Share.Model.Users.ParticipantType;

namespace Dratavo.Mellerex.ParticipantService.Implementation.Services
{
    public class MellerexParticipantService : IParticipantService , IParticipantAnonymizationService
    {
        private readonly IParticipantDataProvider _participantProvider;
        private readonly IRoomServiceClient _roomServiceClient;
        private readonly IMessagingService _messagingService;
        private readonly IMemoryCacheWrapper _memoryCache;
        private readonly ILogger<MellerexParticipantService> _logger;
        /// <summary>
        /// Absolute lifetime of every cache entry this class writes, counted from when the entry is
        /// created or set. A name changed elsewhere can therefore stay visible for up to 50 minutes
        /// unless the keys are cleared.
        /// </summary>
        private readonly TimeSpan expirationToken = TimeSpan.FromMinutes(50);
        /// <summary>
        /// Key prefixes for the two cache families, for example "Participant.{guid}" and
        /// "ExternalParticipant.{externalId}". Both key families hold the same participant model.
        /// </summary>
        private const string PartCacheKey = "Participant";
        private const string ExternalPartCacheKey = "ExternalParticipant";

        public MellerexParticipantService(IParticipantDataProvider participantProvider, IRoomServiceClient roomServiceClient, IMessagingService messagingService, IMemoryCacheWrapper memoryCache, ILogger<MellerexParticipantService> logger)
        {
            _participantProvider = participantProvider;
            _roomServiceClient = roomServiceClient;
            _messagingService = messagingService;
            _memoryCache = memoryCache;
            _logger = logger;
        }

        public async Task<MellerexParticipant?> FindByIdAsync(Guid id)
        {
            ParticipantData participant = await _participantProvider.GetAsync(id);

            return participant == null ? null : participant.ToModel();
        }

        /// <summary>
        /// Resolves every id concurrently through the cache and loads from the provider only on a
        /// miss. An id with no stored participant yields a null element instead of being dropped.
        /// Task.WhenAll returns results in the same order as the input ids.
        /// </summary>
        public async Task<IEnumerable<MellerexParticipant>> GetByIds(IEnumerable<Guid> ids)
        {
            return await Task.WhenAll(ids.Select(async id =>
            {
                string key = GetMellerexParticipantByIdKey(id);
                return await _memoryCache.GetOrCreateAsync(key, async entry =>
                {
                    entry.AbsoluteExpirationRelativeToNow = expirationToken;
                    ParticipantData participant = await _participantProvider.GetAsync(id);
                    return participant?.ToModel();
                });
            }));
        }

        /// <summary>
        /// Uses the provider's extended query and mapping, and bypasses the cache.
        /// </summary>
        public async Task<IEnumerable<MellerexParticipant>> GetByIdsExtended(IEnumerable<Guid> ids)
        {
            var participants = await _participantProvider.GetByIdsExtendedAsync(ids);

            return participants.Select(r => r.ToModelExtended());
        }

        public async Task<IEnumerable<MellerexParticipant>> GetAllAsync()
        {
            var participants = await _participantProvider.GetAllAsync();

            return participants.Select(p => p.ToModel());
        }

        public async Task<IEnumerable<MellerexParticipant>> GetAllExtendedAsync()
        {
            var participants = await _participantProvider.GetAllExtendedAsync();

            return participants.Select(p => p.ToModelExtended());
        }

        public async Task<IEnumerable<MellerexParticipant>> GetByExternalIdsAsync(IEnumerable<string> externalIds)
        {
            IEnumerable<ParticipantData> participant = await _participantProvider.GetByExternalIdAsync(externalIds);

            return participant.Select(p => p.ToModel());
        }

        /// <summary>
        /// Builds a reduced participant holding only the id, external id and display name from the
        /// cached entity, so Type keeps its default. Any failure is reported as null, including the
        /// helper's exception for an unknown external id.
        /// </summary>
        public async Task<MellerexParticipant?> GetByExternalId(string externalId)
        {
            try
            {
                CommonUserEntity participantId = await GetParticipantWithCacheByExternalId(externalId);
                if (participantId == null)
                {
                    return null;
                }
                return new MellerexParticipant() { Id = participantId.UserId, ExternalId = participantId.ExternalId, DisplayName = participantId.UserName };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same cached lookup as GetByExternalId but returns only the id. Errors and unknown
        /// external ids both give null.
        /// </summary>
        public async Task<Guid?> GetParticipantIdByExternalId(string externalId)
        {
            try
            {
                CommonUserEntity participantId = await GetParticipantWithCacheByExternalId(externalId);
                return participantId?.UserId;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the first match of a display-name search, so which participant is returned depends
        /// on the order the provider returns.
        /// </summary>
        public async Task<MellerexParticipant?> FindByUserNameAsync(string userName)
        {
            var models = await _participantProvider.SearchParticipantByDisplayName(userName);

            return models.FirstOrDefault().ToModel();
        }

        /// <summary>
        /// Overload of GetAllAsync that passes a cancellation token through to the provider.
        /// </summary>
        public async Task<IEnumerable<MellerexParticipant>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            var participants = await _participantProvider.GetAllAsync(cancellationToken);

            return participants.Select(p => p.ToModel());
        }

        /// <summary>
        /// Devices are the participants stored with the Phone type. The provider does the
        /// filtering.
        /// </summary>
        public async Task<IEnumerable<MellerexParticipant>> GetAllDevices(CancellationToken cancellationToken = default)
        {
            var participants = await _participantProvider.GetParticipantByType(ParticipantType.Phone, cancellationToken);

            return participants.Select(p => p.ToModel());
        }

        /// <summary>
        /// Filters the name search in memory by comparing the stored integer type with the
        /// data-access Phone value.
        /// </summary>
        public async Task<IEnumerable<MellerexParticipant>> FindDevicesByNameAsync(string deviceName)
        {
            var models = await _participantProvider.SearchParticipantByDisplayName(deviceName);

            return models.Where(p => p.Type == (int)Dratavo.Mellerex.DataAccess.Ado.ParticipantType.Phone)
                .Select(p => p.ToModel());
        }

        /// <summary>
        /// Users are the participants stored with the AAD type.
        /// </summary>
        public async Task<IEnumerable<MellerexParticipant>> GetAllUsers(CancellationToken cancellationToken = default)
        {
            var participants = await _participantProvider.GetParticipantByType(ParticipantType.AAD, cancellationToken);

            return participants.Select(p => p.ToModel());
        }

        /// <summary>
        /// Gets the participant by external id through the cache and has the provider get or create
        /// the row on a miss. The type and display name reach the provider only on a miss. If the
        /// provider returns nothing, the method throws instead of caching a null.
        /// </summary>
        public async Task<CommonUserEntity?> GetOrCreateParticipantIdByExternalId(string externalId, string displayName, ParticipantType type, CancellationToken cancellationToken = default)
        {
            string extIdcacheKey = GetMellerexParticipantByExtIdKey(externalId);

            CommonUserEntity? participant = (await _memoryCache.GetOrCreateAsync(extIdcacheKey, async entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = expirationToken;
                ParticipantData? model = await _participantProvider.GetOrCreateParticipantByExternalIdAsync(externalId, displayName, (int)type, cancellationToken) ?? throw new Exception("Not able to get or create participant id.");
                return model.ToModel();
            })).ToUserEntity();
            // An empty display name never triggers a rename. For example, if the cached name is
            // "A" and "B" is passed, the stored name is updated to "B", both cache keys are
            // evicted and the returned entity already shows "B".
            if (!string.IsNullOrEmpty(displayName) && participant.UserName != displayName)
            {
                participant.UserName = displayName;
                await _participantProvider.UpdateParticipantName(participant.UserId, displayName!, cancellationToken); 
                // Eviction means the next id or external-id lookup reloads the renamed row from
                // the provider.
                ClearParticipantCache(new[] { participant });
            }

            return participant;
        }

        /// <summary>
        /// Reads the caller's public id from the identity and queries the provider directly,
        /// bypassing the cache. Returns null when no participant matches.
        /// </summary>
        public async Task<Guid?> GetCurrentUserMellerexParticipantId(ClaimsPrincipal user)
        {
            var externalId = user.Identity.GetUserInfoPublicId();
            ParticipantData? model = (await _participantProvider.GetByExternalIdAsync(externalId.ToString())).FirstOrDefault();
            return model?.ToModel()?.Id;
        }

        /// <summary>
        /// Removes both the id key and the external-id key for each entity, so both lookup paths
        /// miss on the next read.
        /// </summary>
        public void ClearParticipantCache(IEnumerable<CommonUserEntity> participantsRemoved)
        {
            foreach (var participant in participantsRemoved)
            {
                _memoryCache.Remove(GetMellerexParticipantByIdKey(participant.UserId));
                _memoryCache.Remove(GetMellerexParticipantByExtIdKey(participant.ExternalId));
            }
        }

        /// <summary>
        /// Skips null entries and writes each remaining participant under both keys with the same
        /// 50-minute lifetime.
        /// </summary>
        public async Task UpdateParticipantCache(IEnumerable<CommonUserEntity?> participantsToUpdate)
        {
            var updatedParticipants = participantsToUpdate.Where(p => p != null).Select(p => p.ToMellerexParticipant());
            foreach (var participant in updatedParticipants)
            {
                await _memoryCache.Set(GetMellerexParticipantByIdKey(participant.Id), participant, expirationToken);
                await _memoryCache.Set(GetMellerexParticipantByExtIdKey(participant.ExternalId), participant, expirationToken);
            }
        }

        /// <summary>
        /// The order of steps is: look up, remove from rooms, anonymize in storage, then publish.
        /// External ids with no participant are ignored, and when none match nothing happens. A
        /// failure at any step is logged with the requested ids and rethrown, and the method does
        /// not undo the steps already done.
        /// </summary>
        public async Task AnonymizeParticipants(params string[] externalIds)
        {
            try
            {
                var participants = await GetByExternalIdsAsync(externalIds);

                if (participants.Any())
                {
                    List<Guid> participantIds = participants.Select(p => p.Id).ToList();
                    _logger.LogDebug("Anonymizing users {ExternalIds}", externalIds);

                    await _roomServiceClient.RemoveParticipantsAsync(participantIds);
                    await _participantProvider.AnonymizeAsync(participantIds);

                    // The event carries shared user entities built from the participants found by
                    // the lookup.
                    await _messagingService.PublishAsync(new ParticipantsRemovedEvent()
                    {
                        Participants = participants.Select(p => p.ToUserEntity())
                    });

                    _logger.LogDebug("Successsfully anonymized users {ExternalIds}", participants.Select(p => p.ExternalId));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while Anonymizing Users {ExternalIds}", externalIds);
                throw;
            }
        }

        /// <summary>
        /// The provider performs the synchronization, and every row it returns is announced as
        /// renamed. A null or empty result publishes nothing.
        /// </summary>
        public async Task SynchronizeDeviceNames()
        {
            IEnumerable<ParticipantData>? participants = await _participantProvider.SynchronizeDeviceNames();

            if (participants is null || !participants.Any())
            {
                return;
            }

            IEnumerable<CommonUserEntity> renamedUsers = participants.Select(x => new CommonUserEntity()
            {
                Type = (Share.Model.Users.ParticipantType)x.Type.Value,
                UserId = x.Id,
                UserName = x.DisplayName,
                ExternalId = x.ExternalId
            });

            await _messagingService.PublishAsync(new ParticipantsRenamedEvent()
            {
                Participants = renamedUsers
            });
        }
    
        /// <summary>
        /// Builds the external-id cache key, such as "ExternalParticipant.abc" for external id
        /// "abc".
        /// </summary>
        private static string GetMellerexParticipantByExtIdKey(string externalId)
        {
            return $"{ExternalPartCacheKey}.{externalId}";
        }

        /// <summary>
        /// Builds the id cache key by appending the Guid's default string form to the prefix.
        /// </summary>
        private static string GetMellerexParticipantByIdKey(Guid participantId)
        {
            return $"{PartCacheKey}.{participantId}";
        }

        /// <summary>
        /// Cache-backed lookup by external id that never creates a participant. Unlike
        /// GetOrCreateParticipantIdByExternalId, an unknown external id throws here. The public
        /// callers catch that exception and return null.
        /// </summary>
        private async Task<CommonUserEntity?> GetParticipantWithCacheByExternalId(string externalId)
        {
            string key = GetMellerexParticipantByExtIdKey(externalId);
            return (await _memoryCache.GetOrCreateAsync(key, async entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = expirationToken;
                IEnumerable<ParticipantData?> models = await _participantProvider.GetByExternalIdAsync(externalId);
                var model = models.FirstOrDefault();
                if (model == null)
                {
                    throw new Exception("Not able to get or create participant id.");
                }
                return model.ToModel();
            })).ToUserEntity();
        }

        /// <summary>
        /// Passes the filters, paging values and optional excluded user to the provider. The
        /// provider returns one page and the total count, and the page is mapped with the extended
        /// model.
        /// </summary>
        public async Task<(IEnumerable<MellerexParticipant>, int)> SearchParticipants(string? searchString, ParticipantType? participantType, int? take, int? skip, Guid? excludeUserId = null)
        {
            (IEnumerable<ParticipantData> participants, int count) = await _participantProvider.SearchParticipants(searchString, participantType, take, skip, default, excludeUserId);
            IEnumerable<MellerexParticipant> mellerexParticipants = participants.Select(d => d.ToModelExtended());
            
            return (mellerexParticipants, count);
        }
    }
}
