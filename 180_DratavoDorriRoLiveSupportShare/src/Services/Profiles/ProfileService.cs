/*
 * Wraps a profile repository for one of three profile types, logs each operation and, after each
 * create, update or delete, sends a PROFILE_EVENT to peers through the signaling message service.
 * The constructor maps T to a ProfileType and throws for any other type, so only CallProfile,
 * ChatProfile and RoomProfile can be used. Each write hits the repository first and the peer event
 * is sent afterwards whatever boolean the repository returned. An exception from either step
 * propagates to the caller.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Profile;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events.Profiles;

namespace Dratavo.DorriRo.LiveSupport.Share.Services.Profiles;

/// <summary>
/// Service for managing profiles
/// </summary>
/// <typeparam name="T"></typeparam>
public class ProfileService<T> : IProfileService<T>
    where T: BaseProfile
{
    /// <summary>
    /// Fixed once in the constructor and stamped on every outgoing ProfileEvent.
    /// </summary>
    private readonly ProfileType _profileType;
    private readonly IProfileRepository<T> _repository;
    private readonly ISignalingMessageService _signalingMessageService;
    private readonly ILogger<ProfileService<T>> _logger;
    
    private const string ProfileTypeName = nameof(T);

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="repository"></param>
    /// <param name="signalingMessageService"></param>
    /// <param name="logger"></param>
    /// <exception cref="Exception"></exception>
    public ProfileService(IProfileRepository<T> repository, 
        ISignalingMessageService signalingMessageService,
        ILogger<ProfileService<T>> logger)
    {
        var tType = typeof(T);

        // Exact type comparison: a class derived from CallProfile does not match and falls through
        // to the exception.
        if (tType == typeof(CallProfile))
        {
            _profileType = ProfileType.Call;
        }
        else if (tType == typeof(ChatProfile))
        {
            _profileType = ProfileType.Chat;
        }
        else if (tType == typeof(RoomProfile))
        {
            _profileType = ProfileType.Room;
        }
        else
        {
            throw new Exception($"Invalid message");
        }
        
        _repository = repository;
        _signalingMessageService = signalingMessageService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<T>> GetAllAsync(bool includeDefault = false)
    {
        _logger.LogDebug("Retrieving all profiles of type T");
        
        // includeDefault is passed straight to the repository, which decides whether the default
        // profile is in the list.
        var result = await _repository.GetAllAsync(includeDefault);
        
         _logger.LogDebug("Retrieved all profiles of type T");
         
         return result;
    }

    /// <inheritdoc />
    public T GetDefault()
    {
        // Synchronous pass-through with no logging.
        return _repository.GetDefault();
    }

    /// <inheritdoc />
    public async Task<T?> GetByIdAsync(Guid id)
    {
        _logger.LogDebug("Retrieving with id: {Id}", id);
        
        var result = await _repository.GetAsync(id);
        
        // A null result means no profile had that id; the method returns it as null rather than
        // throwing.
        _logger.LogDebug("Retrieved profile with id: {Id}. Success: {Success}", id, result != null);
        
        return result;
    }

    /// <inheritdoc />
    public async Task<T> CreateProfileAsync(T profile)
    {
        _logger.LogDebug("Creating profile with name: {Name}", profile.Name);
        
        // The repository supplies the new id, which is written onto the caller's own instance;
        // that same object is returned.
        var id = await _repository.InsertAsync(profile);
        profile.Id = id;
        
        _logger.LogDebug("Created profile with id: {Id} and name: {Name}", id, profile.Name);
        // Sent only after the insert succeeded, so peers receive the new id; if the insert throws,
        // no event goes out.
        await SendProfileEvent(ProfileAction.Create, profile.Id, profile.Name);

        return profile;
    }

    /// <inheritdoc />
    public async Task<bool> UpdateProfileAsync(T profile)
    {
        _logger.LogDebug("Updating profile with id {Id}", profile.Id);
        
        var result = await _repository.UpdateAsync(profile);
        
        _logger.LogDebug("Updated profile with id {Id}? {Result}", profile.Id, result);
        // The event is sent even when UpdateAsync returned false.
        await SendProfileEvent(ProfileAction.Update, profile.Id, profile.Name);

        return result;
    }

    /// <inheritdoc />
    public async Task<bool> DeleteProfileAsync(Guid id)
    {
        _logger.LogDebug("Deleting profile with id {Id}", id);
        
        var result = await _repository.DeleteAsync(id);
        
        _logger.LogDebug("Updated profile with id {Id}? {Result}", id, result);
        
        var evt = new ProfileDeletedEvent() { Id = id };
        // Deletes carry no name, so the outgoing ProfileEvent has a null Name; as with updates, it
        // is sent even if DeleteAsync returned false.
        await SendProfileEvent(ProfileAction.Delete, evt.Id);
        
        return result;
    }

    /// <summary>
    /// Builds a ProfileEvent carrying type, action, id and optional name, and sends it to peers
    /// under the PROFILE_EVENT key; any failure in sending propagates to the calling method.
    /// </summary>
    private async Task SendProfileEvent(ProfileAction action, Guid profileId, string? profileName = null)
    {
        var evt = new ProfileEvent()
        {
            ProfileType = _profileType,
            ProfileAction = action,
            Id = profileId,
            Name = profileName
        };
        await _signalingMessageService.SendEventToPeersAsync("PROFILE_EVENT", evt);
    }
}
