/*
 * Adapts the chat-profile data provider to the generic profile repository by converting between
 * ChatProfileData rows and ChatProfile models. The default profile is read from configuration
 * once, at construction. Every provider call passes CancellationToken.None, so callers cannot
 * cancel these operations.
 */
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Profiles;

namespace Dratavo.Mellerex.DataAccess.Ado;

public class ChatProfileRepository(
    IChatProfileDataProvider provider,
    IOptions<ProfileConfiguration<ChatProfile>> profileConfiguration)
    : IProfileRepository<ChatProfile>
{
    private readonly IChatProfileDataProvider provider = provider;
    private readonly ChatProfile defaultProfile = profileConfiguration.Value.Default;

    public async Task<bool> DeleteAsync(Guid id)
    {
        // True only when the provider reports more than zero affected rows.
        var result = await provider.DeleteAsync(id, CancellationToken.None) > 0;
        return result;
    }

    public async Task<IEnumerable<ChatProfile>> GetAllAsync(bool includeDefault = false)
    {
        // Select is deferred, so ToModel runs when the caller enumerates. The configured default
        // is appended last and is never stored.
        var items = (await provider.GetAllAsync(CancellationToken.None)).Select(ToModel);
        if (includeDefault)
        {
            items = items.Append(defaultProfile);
        }
        return items;
    }

    public async Task<ChatProfile> GetAsync(Guid id)
    {
        // Returns null when no row matches the id.
        return (await provider.GetByIdAsync(id, CancellationToken.None)).Select(ToModel).FirstOrDefault();
    }

    public ChatProfile GetDefault()
    {
        return defaultProfile;
    }

    public async Task<Guid> InsertAsync(ChatProfile profile)
    {
        var data = ToData(profile);
        // Any Id on the incoming profile is replaced with a fresh Guid, and the insert's
        // affected-row count is ignored.
        data.Id = Guid.NewGuid();
        await provider.InsertAsync(data, CancellationToken.None);
        return data.Id;
    }

    public async Task<bool> UpdateAsync(ChatProfile profile)
    {
        var data = ToData(profile);
        // Sends a one-element batch; true when any row changed.
        var result = await provider.UpdateAsync(new[] { data }, CancellationToken.None) > 0;
        return result;
    }

    private ChatProfile ToModel(ChatProfileData data)
    {
        // Null SilentInvite or InitOnRoomCreation values become false.
        ChatProfile profile = new()
        {
            Id = data.Id,
            SilentInvite = data.SilentInvite.GetValueOrDefault(),
            InitOnRoomCreation = data.InitOnRoomCreation.GetValueOrDefault(),
            Name = data.Name
        };
        return profile;
    }

    private ChatProfileData ToData(ChatProfile model)
    {
        return new ChatProfileData
        {
            Id = model.Id,
            SilentInvite = model.SilentInvite,
            InitOnRoomCreation = model.InitOnRoomCreation,
            Name = model.Name
        };
    }
}
