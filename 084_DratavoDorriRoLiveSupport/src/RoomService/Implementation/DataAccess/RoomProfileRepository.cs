/*
 * Adapts a room profile data provider to the IProfileRepository contract, mapping RoomProfileData
 * rows to RoomProfile models and back. A default profile from configuration is kept in memory,
 * handed out by GetDefault and optionally added to GetAllAsync, but never written through the
 * provider. Every provider call passes CancellationToken.None, so none can be cancelled.
 */
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess;

/// <summary>
/// Provides operations for managing room profiles.
/// </summary>
public class RoomProfileRepository(
    IRoomProfileDataProvider provider,
    IOptions<ProfileConfiguration<RoomProfile>> profileConfiguration)
    : IProfileRepository<RoomProfile>
{
    private readonly IRoomProfileDataProvider dataProvider = provider;
    /// <summary>
    /// Read once at construction, so later changes to the options are not seen by this instance.
    /// </summary>
    private readonly RoomProfile defaultProfile = profileConfiguration.Value.Default;

    /// <inheritdoc/>
    public async Task<bool> DeleteAsync(Guid id)
        => await dataProvider.DeleteAsync(id, CancellationToken.None) > 0;

    /// <inheritdoc/>
    public async Task<IEnumerable<RoomProfile>> GetAllAsync(bool includeDefault = false)
    {
        // Select is deferred: the rows are fetched here, but ToModel runs each time the returned
        // sequence is enumerated.
        var profiles = (await dataProvider.GetAllAsync(CancellationToken.None)).Select(ToModel);

        // The default profile goes last, after the stored ones, and only when asked for.
        if (includeDefault)
            profiles = profiles.Append(defaultProfile);

        return profiles;
    }

    /// <inheritdoc/>
    public async Task<RoomProfile?> GetAsync(Guid id)
        => (await dataProvider.GetByProfileIdAsync(id, CancellationToken.None)).Select(ToModel).FirstOrDefault();

    /// <inheritdoc/>
    public RoomProfile GetDefault() => defaultProfile;

    /// <inheritdoc/>
    public async Task<Guid> InsertAsync(RoomProfile profile)
    {
        RoomProfileData data = ToDataModel(profile);
        // Any Id already on the incoming profile is replaced by a fresh one, which is what the
        // caller gets back.
        data.Id = Guid.NewGuid();
        await dataProvider.InsertAsync(data, CancellationToken.None);

        return data.Id;
    }

    /// <inheritdoc/>
    public async Task<bool> UpdateAsync(RoomProfile profile)
    {
        RoomProfileData data = ToDataModel(profile);

        // True only when the provider reports at least one affected row.
        return await dataProvider.UpdateAsync(new[] { data }, CancellationToken.None) > 0;
    }

    /// <summary>
    /// A null AllowPublicJoin in storage is read as false.
    /// </summary>
    private RoomProfile ToModel(RoomProfileData data)
        => new RoomProfile
        {
            Id = data.Id,
            AllowPublicJoin = data.AllowPublicJoin ?? false,
            Name = data.Name
        };

    private RoomProfileData ToDataModel(RoomProfile model)
        => new RoomProfileData
        {
            Id = model.Id,
            AllowPublicJoin = model.AllowPublicJoin,
            Name = model.Name
        };
}
