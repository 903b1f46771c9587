/*
 * Adapts the call-profile storage provider to the generic profile repository, mapping between
 * storage rows and the shared CallProfile model in both directions. The default profile comes from
 * configuration, is never written to storage by this class, and is only returned by GetDefault or
 * appended by GetAllAsync. Every provider call passes default, which is CancellationToken.None, so
 * none of these operations can be cancelled.
 */
using System.Threading.Tasks;
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.Profiles;
using CallProfile = Dratavo.Mellerex.Share.Model.Profiles.CallProfile;
using DataCallProfile = Dratavo.Mellerex.DataAccess.Ado.CallProfileData;
using Microsoft.Extensions.Options;

namespace Dratavo.Mellerex.CallService.Implementation.DataAccess;

public class CallProfileRepository : IProfileRepository<CallProfile>
{

    private readonly ICallProfileDataProvider provider;
    private readonly CallProfile defaultCallProfile;

    public CallProfileRepository(
        ICallProfileDataProvider provider,
        IOptions<ProfileConfiguration<CallProfile>> profileConfiguration)
    {
        this.provider = provider;
        // Read once here, so later changes to the options value are not seen by this instance.
        defaultCallProfile = profileConfiguration.Value.Default;
    }

    public async Task<bool> DeleteAsync(Guid id)
    {
        var rowCount = await provider.DeleteAsync(id, default);

        // Success means at least one row was affected; a count of zero returns false.
        return rowCount > 0;
    }

    public async Task<CallProfile> GetAsync(Guid id)
    {
        var result = await provider.GetByIdAsync(id, default);

        // Yields null when the provider returns no rows; if several rows come back, only the first
        // is used.
        return result.Select(Map).FirstOrDefault();
    }

    public async Task<IEnumerable<CallProfile>> GetAllAsync(bool includeDefault = false)
    {
        var result = await provider.GetAllAsync(default);

        // Select is lazy, so Map runs when the caller enumerates the result, not here.
        var collection = result.Select(Map);

        if (includeDefault)
        {
            collection = collection.Append(defaultCallProfile);
        }

        return collection;
    }

    public CallProfile GetDefault()
    {
        return defaultCallProfile;
    }

    public async Task<Guid> InsertAsync(CallProfile profile)
    {
        var entity = Map(profile);
        // Any Id on the incoming profile is replaced by a fresh one, so the returned id is the
        // only way to find the new row.
        entity.Id = Guid.NewGuid();
        await provider.InsertAsync(entity, default);

        return entity.Id;
    }

    public async Task<bool> UpdateAsync(CallProfile profile)
    {
        var entity = Map(profile);

        // Uses the batch overload, documented as an UPSERT, with a one-item array rather than the
        // column-masked update.
        var rowCount = await provider.UpdateAsync(new[] { entity }, default);

        return rowCount > 0;
    }


    private CallProfile Map(DataCallProfile profile)
    {
        return new CallProfile
        {
            Id = profile.Id,
            Name = profile.Name,
            CallType = profile.CallType.HasValue ? (CallType)profile.CallType.Value : CallType.Audio,
            InitOnRoomCreation = profile.InitOnRoomCreation.GetValueOrDefault(),
            SilentInvite = profile.SilentInvite.GetValueOrDefault()
        };
    }

    private DataCallProfile Map(CallProfile profile)
    {
        return new DataCallProfile
        {
            Id = profile.Id,
            CallType = (int)profile.CallType,
            InitOnRoomCreation = profile.InitOnRoomCreation,
            Name = profile.Name,
            SilentInvite = profile.SilentInvite
        };
    }
}
