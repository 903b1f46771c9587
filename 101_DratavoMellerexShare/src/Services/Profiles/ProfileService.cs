/*
 * Generic service for call, chat and room profiles that passes reads and writes to a repository.
 * After each create, update or delete it announces the change to peer servers as a PROFILE_EVENT
 * carrying the profile kind, action, id and name. The profile kind is fixed once in the
 * constructor from the type argument and reused for every event. Repository exceptions are not
 * caught and reach the caller.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Profile;
using Dratavo.Mellerex.Share.PubSub.Contract.Events.Profiles;

namespace Dratavo.Mellerex.Share.Services.Profiles;

public class ProfileService<T> : IProfileService<T>
    where T : BaseProfile
{
    private readonly ProfileType _profileType;
    private readonly IProfileRepository<T> _repository;
    private readonly ISignalingMessageService _signalingMessageService;
    private readonly ILogger<ProfileService<T>> _logger;

    private static readonly string ProfileTypeName = typeof(T).Name;

    public ProfileService(IProfileRepository<T> repository, ISignalingMessageService signalingMessageService, ILogger<ProfileService<T>> logger)
    {
        // Only CallProfile, ChatProfile and RoomProfile are accepted; any other BaseProfile type
        // throws here, so resolving the service for it fails at construction.
        var profileType = typeof(T);
        if (profileType == typeof(CallProfile))
        {
            _profileType = ProfileType.Call;
        }
        else if (profileType == typeof(ChatProfile))
        {
            _profileType = ProfileType.Chat;
        }
        else if (profileType == typeof(RoomProfile))
        {
            _profileType = ProfileType.Room;
        }
        else
        {
            throw new Exception("Invalid message");
        }

        _repository = repository;
        _signalingMessageService = signalingMessageService;
        _logger = logger;
    }

    public async Task<System.Collections.Generic.IEnumerable<T>> GetAllAsync(bool includeDefault = false)
    {
        _logger.LogDebug($"Retrieving all profiles of type {ProfileTypeName}");
        var response = await _repository.GetAllAsync(includeDefault);
        _logger.LogDebug($"Retrieved all profiles of type {ProfileTypeName}");
        return response;
    }

    public T GetDefault()
    {
        return _repository.GetDefault();
    }

    public async Task<T> GetByIdAsync(Guid id)
    {
        _logger.LogDebug($"Retrieving with id: {id}");
        var response = await _repository.GetAsync(id);
        _logger.LogDebug($"Retrieved profile with id: {id}. Success: {response != null}");
        return response;
    }

    public async Task<T> CreateProfileAsync(T profile)
    {
        _logger.LogDebug($"Creating profile with name: {profile.Name}");
        // The repository returns the new id, which is written back onto the caller's instance
        // before the event, so peers receive the real id; that same instance is returned.
        var profileId = await _repository.InsertAsync(profile);
        profile.Id = profileId;

        _logger.LogDebug($"Created profile with id: {profileId} and name: {profile.Name}");

        // Notify changes in profiles
        await SendProfileEvent(ProfileAction.Create, profile.Id, profile.Name);

        return profile;
    }

    public async Task<bool> UpdateProfileAsync(T profile)
    {
        _logger.LogDebug($"Updating profile with id {profile.Id}");
        // The event below is sent whatever the repository returns, so peers are told of an update
        // even when result is false.
        var result = await _repository.UpdateAsync(profile);
        _logger.LogDebug($"Updated profile with id {profile.Id}? {result}");

        // Notify changes in profiles
        await SendProfileEvent(ProfileAction.Update, profile.Id, profile.Name);

        return result;
    }

    public async Task<bool> DeleteProfileAsync(Guid id)
    {
        _logger.LogDebug($"Deleting profile with id {id}");
        var result = await _repository.DeleteAsync(id);
        _logger.LogDebug($"Updated profile with id {id}? {result}");

        // Notify changes in profiles
        var profileDeletedEvent = new ProfileDeletedEvent { Id = id };
        // Delete events carry only the id and leave the name null; as with update, the event is
        // sent regardless of result.
        await SendProfileEvent(ProfileAction.Delete, profileDeletedEvent.Id);

        return result;
    }

    private async Task SendProfileEvent(ProfileAction action, Guid profileId, string profileName = null)
    {
        var profileEvent = new ProfileEvent { ProfileType = _profileType, ProfileAction = action, Id = profileId, Name = profileName };
        // Only SendEventToPeersAsync is called here, so no MediatR notification is published for
        // local handlers.
        await _signalingMessageService.SendEventToPeersAsync<ProfileEvent>("PROFILE_EVENT", profileEvent);
    }
}
