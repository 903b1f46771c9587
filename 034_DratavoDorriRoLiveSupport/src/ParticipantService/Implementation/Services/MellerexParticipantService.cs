using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Utils;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using System.Security.Claims;
using ParticipantType = Dratavo.DorriRo.LiveSupport.Share.Model.Users.ParticipantType;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Services;

/// <summary>
/// Represents a service for managing participants in a Mellerex.
/// </summary>
public class MellerexParticipantService : IParticipantService, IParticipantAnonymizationService
{
    private IParticipantDataProvider _participantProvider;
    private IRoomServiceClient _roomServiceClient;
    private IMessagingService _messagingService;
    private IMemoryCacheWrapper _cache;
    private ILogger<MellerexParticipantService> _logger;
    private readonly TimeSpan _cacheExpirationPeriod;
    private const string _participantCacheKey = "Participant";
    private const string _externalParticipantCacheKey = "ExternalParticipant";

    /// <summary>
    /// Represents an anonymized participant.
    /// </summary>
    private MellerexParticipant _anonymizedParticipant;

    /// <summary>
    /// Represents a service for managing participants in a Mellerex.
    /// </summary>
    public MellerexParticipantService(
        IParticipantDataProvider participantProvider,
        IRoomServiceClient roomServiceClient,
        IMessagingService messagingService,
        IMemoryCacheWrapper memoryCache,
        ILogger<MellerexParticipantService> logger)
    {
        _participantProvider = participantProvider;
        _roomServiceClient = roomServiceClient;
        _messagingService = messagingService;
        _cache = memoryCache;
        _logger = logger;
        // All cache entries written by this service use this 50-minute absolute expiry.
        _cacheExpirationPeriod = TimeSpan.FromMinutes(50);
    }

    /// <summary>
    /// Finds a participant by their ID asynchronously.
    /// </summary>
    /// <param name="id">The ID of the participant to find.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the MellerexParticipant object if found 
    /// otherwise null.</returns>
    public async Task<MellerexParticipant> FindByIdAsync(Guid id)
    {
        var dbResult = await _participantProvider.GetAsync(id, CancellationToken.None);

        return dbResult?.ToModel();
    }

    /// <summary>
    ///  Finds participants by their IDs asynchronously.
    /// </summary>
    /// <param name="ids">The IDs of the participants to find.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the MellerexParticipants object if found 
    /// otherwise empty.</returns>
    public async Task<IEnumerable<MellerexParticipant>> GetByIds(IEnumerable<Guid> ids)
    {
        return await Task.WhenAll(ids.Select(async id =>
        {
            // Each id is looked up concurrently through the per-id cache. A null result from
            // FindByIdAsync is cached too, so a missing participant reads as null for up to 50
            // minutes. Results come back in the same order as ids, and duplicates resolve to the
            // same key.
            return await _cache.GetOrCreateAsync(GetCacheKey(id), (entry) =>
            {
                entry.AbsoluteExpirationRelativeToNow = _cacheExpirationPeriod;

                return FindByIdAsync(id);
            });
        }));
    }

    /// <summary>
    /// Retrieves participants with their associated room memberships and presentation states by their IDs asynchronously.
    /// </summary>
    /// <param name="ids">The IDs of the participants to find.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the MellerexParticipants object if found 
    /// otherwise empty.</returns>
    public async Task<IEnumerable<MellerexParticipant>> GetByIdsExtended(IEnumerable<Guid> ids)
    {
        var dbResult = await _participantProvider.GetByIdsExtendedAsync(ids);
        return dbResult.Select(r => r.ToModelExtended());
    }

    /// <summary>
    /// Retrieves all mellerex participants asynchronously.
    /// </summary>
    /// <returns>A task representing the asynchronous operation. The task result contains a collection of mellerex participants.</returns>
    public async Task<IEnumerable<MellerexParticipant>> GetAllAsync()
    {
        var dbResult = await _participantProvider.GetAllAsync(CancellationToken.None);

        return dbResult.Select(p => p.ToModel());
    }

    /// <summary>
    /// Retrieves all mellerex participants asynchronously with their associated room memberships and presentation states.
    /// </summary>
    /// <returns>A task representing the asynchronous operation. The task result contains a collection of mellerex participants.</returns>
    public async Task<IEnumerable<MellerexParticipant>> GetAllExtendedAsync()
    {
        var dbResult = await _participantProvider.GetAllExtendedAsync();

        return dbResult.Select(p => p.ToModelExtended());
    }

    /// <summary>
    /// Retrieves participants by their external IDs asynchronously.
    /// </summary>
    /// <param name="externalIds">The external IDs of the participants to retrieve.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a collection of mellerex participants.</returns>
    public async Task<IEnumerable<MellerexParticipant>> GetByExternalIdsAsync(IEnumerable<string> externalIds)
    {
        var dbResult = await _participantProvider.GetByExternalIdAsync(externalIds, CancellationToken.None);

        return dbResult.Select(p => p.ToModel());
    }

    public async Task<MellerexParticipant> GetByExternalId(string externalId)
    {
        try
        {
            var participant = await GetParticipant(externalId);

            if (participant == null)
            {
                return null;
            }

            // The result carries only Id, ExternalId and DisplayName. The other MellerexParticipant
            // fields are left at their defaults, because the value has gone through
            // CommonUserEntity first.
            return new MellerexParticipant
            {
                Id = participant.UserId,
                ExternalId = participant.ExternalId,
                DisplayName = participant.UserName
            };
        }
        catch (Exception)
        {
            return null;
        }
    }

    public async Task<Guid?> GetParticipantIdByExternalId(string externalId)
    {
        try
        {
            // Any lookup failure, including an unknown external id, is reported as null rather
            // than thrown.
            return (await GetParticipant(externalId))?.UserId;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private async Task<CommonUserEntity> GetParticipant(string externalId)
    {

        // Shares its cache key with GetOrCreateParticipantIdByExternalId, so an entry written by
        // either method serves both. When no row exists, the factory throws. The public callers
        // above catch that and return null, so an unknown external id shows up as null and is not
        // cached.
        return (await _cache.GetOrCreateAsync(GetExternalCacheKey(externalId), async (entry) =>
        {
            entry.AbsoluteExpirationRelativeToNow = _cacheExpirationPeriod;

            var result = await _participantProvider.GetByExternalIdAsync(externalId, CancellationToken.None);

            var user = result.FirstOrDefault() ?? throw new Exception("Not able to get or create participant id.");

            return user.ToModel();
        })!).ToUserEntity();
    }

    /// <summary>
    /// Finds a mellerex participant by their username asynchronously.
    /// </summary>
    /// <param name="userName">The username of the participant to find.</param>
    /// <returns> A Task representing the asynchronous operation. The task result contains the found MellerexParticipant instance.</returns> 
    public async Task<MellerexParticipant> FindByUserNameAsync(string userName)
    {
        var searchResult = await _participantProvider.SearchParticipantByDisplayName(userName, CancellationToken.None);

        // The first match by display name is used. Only ordering by the provider decides which one
        // that is when names repeat.
        return searchResult.FirstOrDefault().ToModel();
    }

    /// <summary>
    /// Retrieves all mellerex participants asynchronously.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a collection of mellerex participants.</returns>
    public async Task<IEnumerable<MellerexParticipant>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        var dbResult = await _participantProvider.GetAllAsync(cancellationToken);

        return dbResult.Select(p => p.ToModel());
    }

    /// <summary>
    /// Retrieves all mellerex participants who are devices asynchronously.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a collection of mellerex participants.</returns>
    public async Task<IEnumerable<MellerexParticipant>> GetAllDevices(CancellationToken cancellationToken = default)
    {
        var dbResult = await _participantProvider.GetParticipantByType((int)ParticipantType.Device, cancellationToken);

        return dbResult.Select(p => p.ToModel());
    }

    /// <summary>
    ///  Finds mellerex participants that are devices by their deviceName asynchronously.
    /// </summary>
    /// <param name="deviceName">The device name to search for.</param>
    /// <returns>A Task representing the asynchronous operation. The task result contains the found MellerexParticipant instances.</returns> 
    public async Task<IEnumerable<MellerexParticipant>> FindDevicesByNameAsync(string deviceName)
    {
        var searchResult = await _participantProvider.SearchParticipantByDisplayName(deviceName, CancellationToken.None);

        // The display-name search is not limited by type, so devices are filtered here after the
        // query.
        return searchResult
            .Where(p => p.Type == (int)ParticipantType.Device)
            .Select(p => p.ToModel());
    }

    /// <summary>
    /// Retrieves all mellerex participants who are users asynchronously.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a collection of mellerex participants.</returns>
    public async Task<IEnumerable<MellerexParticipant>> GetAllUsers(CancellationToken cancellationToken = default)
    {
        var dbResult = await _participantProvider.GetParticipantByType((int)ParticipantType.User, cancellationToken);

        return dbResult.Select(p => p.ToModel());
    }

    /// <summary>
    /// Asynchronously gets or creates a participant based on the specified external ID.
    /// </summary>
    /// <param name="externalId">The external ID of the participant.</param>
    /// <param name="displayName">The display name for the participant.</param>
    /// <param name="type">The participant type.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A CommonUserEntity instance representing the created or retrieved participant.</returns>
    public async Task<CommonUserEntity> GetOrCreateParticipantIdByExternalId(string externalId, string displayName, ParticipantType type, CancellationToken cancellationToken = default)
    {
        var key = GetExternalCacheKey(externalId);

        // Both lookup and creation go through the same external-id cache entry, which lasts 50
        // minutes. A cached hit skips the data provider, so a participant created or changed
        // elsewhere within that window is not seen here until the entry expires or is cleared.
        var participant = (await _cache.GetOrCreateAsync(key, async (entry) =>
        {
            entry.AbsoluteExpirationRelativeToNow = _cacheExpirationPeriod;

            var result = await _participantProvider.GetOrCreateParticipantByExternalIdAsync(externalId, displayName, (int)type, cancellationToken);

            var user = result ?? throw new Exception("Not able to get or create participant id.");

            return user.ToModel();
        })!).ToUserEntity();

        //rename user
        if (!string.IsNullOrEmpty(displayName) && participant.UserName != displayName)
        {
            participant.UserName = displayName;

            await _participantProvider.UpdateParticipantName(participant.UserId, displayName, cancellationToken);

            ClearParticipantCache(new[] { participant });
        }

        return participant;
    }

    /// <summary>
    /// Retrieves the Mellerex participant ID associated with the current user.
    /// </summary>
    /// <param name="user">The ClaimsPrincipal representing the current user.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the Mellerex participant ID if found otherwise null.</returns>
    public async Task<Guid?> GetCurrentUserMellerexParticipantId(ClaimsPrincipal user)
    {
        var publicId = user.Identity.GetUserInfoPublicId();

        // The public id from the caller's identity is matched as a string external id. This
        // bypasses the external-id cache, so it always reads the datastore.
        return (await _participantProvider.GetByExternalIdAsync(publicId.ToString(), CancellationToken.None))
            .FirstOrDefault()
            ?.ToModel()?.Id;
    }

    /// <summary>
    /// Clears the cache for participants who are removed.
    /// </summary>
    /// <param name="participantsRemoved">The participants that have been removed.</param>
    public void ClearParticipantCache(IEnumerable<CommonUserEntity> participantsRemoved)
    {
        // Both keys are removed because a participant can be cached under its Guid and under its
        // external id independently. Clearing only one would let stale data be served through the
        // other.
        foreach (var participant in participantsRemoved)
        {
            _cache.Remove(GetCacheKey(participant.UserId));
            _cache.Remove(GetExternalCacheKey(participant.ExternalId));
        }
    }

    public async Task UpdateParticipantCache(IEnumerable<CommonUserEntity> participantsToUpdate)
    {
        // Null entries are dropped before mapping. Each remaining participant is written under
        // both its Guid key and its external-id key, so lookups by either path see the same
        // object.
        var participants = participantsToUpdate.Where(p => p != null).Select(p => p.ToMellerexParticipant());

        foreach (var participant in participants)
        {
            await _cache.SetValue(GetCacheKey(participant.Id), participant, _cacheExpirationPeriod);
            await _cache.SetValue(GetExternalCacheKey(participant.ExternalId), participant, _cacheExpirationPeriod);
        }
    }

    /// <summary>
    /// Anonymizes participants by clearing their details, such as names and content.
    /// </summary>
    /// <param name="externalIds">participants ExternalId</param>
    public async Task AnonymizeParticipants(params string[] externalIds)
    {
        try
        {
            var participants = await GetByExternalIdsAsync(externalIds);

            // The check is for participants that were found in the datastore, not for externalIds
            // being non-empty. Unknown external ids are skipped without a log entry.
            if (participants.Any())
            {
                var participantIds = participants.Select(p => p.Id).ToList();

                _logger.LogDebug("Anonymizing users {ExternalIds}", externalIds);

                // Participants are removed from their rooms before their rows are anonymized. The
                // ParticipantsRemovedEvent is published only after both steps succeed. If either
                // step throws, the catch below logs the error, nothing is published and the caller
                // gets the exception.
                await _roomServiceClient.RemoveParticipantsAsync(participantIds);

                await _participantProvider.AnonymizeAsync(participantIds, CancellationToken.None);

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
    /// Retrieves or creates an anonymized participant.
    /// If the participant has not been loaded yet, it gets or creates the anonymized participant in the datastore
    /// and keeps the result for later calls.
    /// </summary>
    /// <returns>The anonymized participant, or null if none could be retrieved.</returns>
    public async Task<MellerexParticipant> GetOrCreateAnonymizedParticipant()
    {
        // The first non-null result is kept for the lifetime of this service instance. A null
        // result is not kept, so the next call asks the datastore again. Concurrent first calls
        // may each reach the provider.
        return _anonymizedParticipant ??= (await _participantProvider.GetOrCreateAnonymizedParticipant(CancellationToken.None))?.ToModel();
    }

    /// <summary>
    /// Asynchronously synchronizes the display names of participants with their respective device names.
    /// </summary>
    public async Task SynchronizeDeviceNames()
    {
        var renamedDevices = await _participantProvider.SynchronizeDeviceNames(CancellationToken.None);

        // Nothing is published when the provider reports no renamed devices or returns null.
        if (renamedDevices == null || !renamedDevices.Any())
        {
            return;
        }

        // ParticipantType is cast straight from the stored int. A value with no matching enum
        // member still casts without error.
        var users = renamedDevices.Select(x => new CommonUserEntity { Type = (ParticipantType)x.Type, UserId = x.Id, UserName = x.DisplayName, ExternalId = x.ExternalId });

        await _messagingService.PublishAsync(new ParticipantsRenamedEvent()
        {
            Participants = users
        });
    }

    /// <summary>
    /// Searches participants in the participant datastore.
    /// </summary>
    /// <param name="searchString">The search parameric to search for in the display name.</param>
    /// <param name="participantType">One of: 0-Device, 1-User, null-Any</param>
    /// <param name="take">Limit the result set</param>
    /// <param name="skip">Skip from index in the result set</param>
    /// <param name="excludeUserId">User id to exclude from results</param>
    /// <returns>An enumerable of MellerexParticipant instances representing the search result.</returns>
    public async Task<(IEnumerable<MellerexParticipant> participants, int totalCount)> SearchParticipants(string searchString, ParticipantType? participantType, int? take, int? skip, Guid? excludeUserId = null)
    {
        var (searchResult, totalCount) = await _participantProvider.SearchParticipants(searchString, participantType, take, skip, CancellationToken.None, excludeUserId);

        return (searchResult.Select(d => d.ToModelExtended()), totalCount);
    }

    /// <summary>
    /// Generates the cache key for a participant based on their external ID.
    /// </summary>
    /// <param name="externalId">The external ID of the participant.</param>
    /// <returns>The cache key for the participant.</returns>
    private static string GetExternalCacheKey(string externalId) => _externalParticipantCacheKey + "." + externalId;

    /// <summary>
    /// Generates the cache key for a participant based on their ID.
    /// </summary>
    /// <param name="id">The ID of the participant.</param>
    /// <returns>The cache key for the participant.</returns>
    private static string GetCacheKey(Guid id) => $"{_participantCacheKey}.{id}";
}
