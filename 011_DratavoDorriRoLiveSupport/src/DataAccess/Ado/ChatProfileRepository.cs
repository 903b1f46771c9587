/*
 * Converts chat profile rows from IChatProfileDataProvider into ChatProfile objects and back. It
 * also serves a default profile read once from configuration at construction; that default is
 * never stored through the provider. Reads map each row through CreateProfile, and writes map
 * through CreateProfileData. Every provider call passes CancellationToken.None, so these
 * operations can't be cancelled from here.
 */
namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

public class ChatProfileRepository : IProfileRepository<ChatProfile>
{
    private readonly IChatProfileDataProvider _provider;
    /// <summary>
    /// Taken from the options in the constructor; GetDefault and GetAllAsync with includeDefault
    /// both return this same instance.
    /// </summary>
    private readonly ChatProfile _default;

    public ChatProfileRepository(IChatProfileDataProvider provider, IOptions<ProfileConfiguration<ChatProfile>> profileConfiguration)
    {
        _provider = provider;
        _default = profileConfiguration.Value.Default;
    }

    public async Task<bool> DeleteAsync(Guid id)
    {
        var result = await _provider.DeleteAsync(id, CancellationToken.None);
        // The provider returns an affected-row count, so an unknown id gives zero and yields
        // false.
        return result > 0;
    }

    public async Task<IEnumerable<ChatProfile>> GetAllAsync(bool includeDefault = false)
    {
        // Select is deferred, so rows are mapped only when the caller enumerates the result.
        var profiles = (await _provider.GetAllAsync(CancellationToken.None)).Select(CreateProfile);

        if (includeDefault)
        {
            // The default is added after all stored profiles, not persisted alongside them.
            profiles = profiles.Append(_default);
        }

        return profiles;
    }

    public async Task<ChatProfile?> GetAsync(Guid id)
    {
        // An id with no matching row yields null through FirstOrDefault.
        return (await _provider.GetByIdAsync(id, CancellationToken.None)).Select(CreateProfile).FirstOrDefault();
    }

    public ChatProfile GetDefault()
    {
        return _default;
    }

    public async Task<Guid> InsertAsync(ChatProfile profile)
    {
        var profileData = CreateProfileData(profile);
        // Any Id already set on the input profile is replaced; the newly generated one is
        // returned.
        profileData.Id = Guid.NewGuid();
        await _provider.InsertAsync(profileData, CancellationToken.None);
        return profileData.Id;
    }

    public async Task<bool> UpdateAsync(ChatProfile profile)
    {
        var profileData = CreateProfileData(profile);
        var result = await _provider.UpdateAsync(new[] { profileData }, CancellationToken.None);

        return result > 0;
    }

    private ChatProfile CreateProfile(ChatProfileData data)
    {
        return new ChatProfile
        {
            Id = data.Id,
            SilentInvite = data.SilentInvite ?? false,
            InitOnRoomCreation = data.InitOnRoomCreation ?? false,
            Name = data.Name
        };
    }

    private ChatProfileData CreateProfileData(ChatProfile profile)
    {
        return new ChatProfileData
        {
            Id = profile.Id,
            InitOnRoomCreation = profile.InitOnRoomCreation,
            SilentInvite = profile.SilentInvite,
            Name = profile.Name
        };
    }
}
