/*
 * Adapts the call profile data provider to the shared profile repository contract and converts
 * stored CallProfileData rows to CallProfile objects and back. A default profile is read once from
 * configuration at construction and is never stored. It appears only through GetDefault and, when
 * requested, at the end of GetAllAsync. Every provider call passes CancellationToken.None, so
 * these operations cannot be cancelled by callers.
 */
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess;

public class CallProfileRepository : IProfileRepository<CallProfile>
{
    private readonly ICallProfileDataProvider _dataProvider;
    private readonly CallProfile _defaultProfile;

    public CallProfileRepository(ICallProfileDataProvider provider, IOptions<ProfileConfiguration<CallProfile>> profileConfiguration)
    {
        _dataProvider = provider;
        _defaultProfile = profileConfiguration.Value.Default;
    }

    public async Task<bool> DeleteAsync(Guid id)
    {
        // Any positive count from the provider means success, and zero or a negative count gives
        // false.
        return await _dataProvider.DeleteAsync(id, CancellationToken.None) > 0;
    }

    public async Task<IEnumerable<CallProfile>> GetAllAsync(bool includeDefault = default)
    {
        var result = (await _dataProvider.GetAllAsync(CancellationToken.None)).Select(Map);
        if (includeDefault)
        {
            // The configured default goes after the stored profiles, so a caller that takes the
            // first item gets a stored profile whenever one exists.
            result = result.Append(_defaultProfile);
        }
        return result;
    }

    public async Task<CallProfile?> GetAsync(Guid id)
    {
        // Only the first mapped row is used, and an empty result gives null.
        return (await _dataProvider.GetByIdAsync(id, CancellationToken.None)).Select(Map).FirstOrDefault();
    }

    public CallProfile GetDefault()
    {
        return _defaultProfile;
    }

    public async Task<Guid> InsertAsync(CallProfile profile)
    {
        var profileData = Map(profile);
        // Any Id already on the incoming profile is overwritten, so the caller learns the new id
        // only from the return value.
        profileData.Id = Guid.NewGuid();

        await _dataProvider.InsertAsync(profileData, CancellationToken.None);

        return profileData.Id;
    }

    public async Task<bool> UpdateAsync(CallProfile profile)
    {
        var profileData = Map(profile);
        // A one-item collection is passed to the batch overload, and a positive count gives true.
        return await _dataProvider.UpdateAsync([profileData], CancellationToken.None) > 0;
    }

    /// <summary>
    /// A null CallType becomes Group and null flags become false. Name is taken as non-null without
    /// a check, so a null column still yields a null Name.
    /// </summary>
    private CallProfile Map(CallProfileData data)
    {
        return new CallProfile
        {
            Id = data.Id,
            Name = data.Name!,
            CallType = data.CallType is not null ? (CallType)data.CallType : CallType.Group,
            InitOnRoomCreation = data.InitOnRoomCreation ?? false,
            SilentInvite = data.SilentInvite ?? false
        };
    }

    /// <summary>
    /// CallType is stored as its integer value, which the reverse mapping casts back.
    /// </summary>
    private CallProfileData Map(CallProfile profile)
    {
        return new CallProfileData
        {
            Id = profile.Id,
            CallType = (int)profile.CallType,
            InitOnRoomCreation = profile.InitOnRoomCreation,
            Name = profile.Name!,
            SilentInvite = profile.SilentInvite
        };
    }
}
