using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Profiles;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess;

/// <summary>
/// Provides methods to manage Room profile.
/// </summary>
/// <param name="provider">DataAccess layer service.</param>
/// <param name="profileConfiguration">Configuration containing default Room profile.</param>
public class RoomProfileRepository(IRoomProfileDataProvider provider, IOptions<ProfileConfiguration<RoomProfile>> profileConfiguration) : IProfileRepository<RoomProfile>
{
    private readonly IRoomProfileDataProvider _provider = provider;
    private readonly RoomProfile _defaultProfile = profileConfiguration.Value.Default;

    /// <summary>
    /// Deletes a Room profile based on the provided ID.
    /// </summary>
    /// <param name="id">The unique identifier of the Room profile to be deleted.</param>
    /// <returns>
    /// <c>true</c> if the deletion was successful; <c>false</c> otherwise.
    /// </returns>
    public async Task<bool> DeleteAsync(Guid id) => (await _provider.DeleteAsync(id)) > 0;

    /// <summary>
    /// Retrieves all the Room profiles including default or not.
    /// </summary>
    /// <param name="includeDefault">Pass <c>true</c> to include default profile.</param>
    /// <returns>An <see cref="IEnumerable<Share.Model.Profiles.RoomProfile>" /> representing the list of profiles.</returns>
    public async Task<IEnumerable<Share.Model.Profiles.RoomProfile>> GetAllAsync(bool includeDefault = false)
    {
        var profiles = (await _provider.GetAllAsync()).Select(ToProfile);
        if (includeDefault)
        {
            profiles = profiles.Append(_defaultProfile);
        }

        return profiles;
    }

    /// <summary>
    /// Retrieves a specific Room profile based on the provided ID.
    /// </summary>
    /// <param name="id">The unique identifier of the Room profile to be retrieved.</param>
    /// <returns>The <see cref="Share.Model.Profiles.RoomProfile"/> associated with the provided ID.</returns>
    public async Task<Share.Model.Profiles.RoomProfile> GetAsync(Guid id) =>
        (await _provider.GetByProfileIdAsync(id)).Select(ToProfile).FirstOrDefault();

    /// <summary>
    /// Retrieves the default Room profile.
    /// </summary>
    /// <returns>The default <see cref="Share.Model.Profiles.RoomProfile"/> object.</returns>
    public Share.Model.Profiles.RoomProfile GetDefault() => _defaultProfile;

    /// <summary>
    /// Inserts the given Room profile into the store.
    /// </summary>
    /// <param name="profile">The <see cref="Share.Model.Profiles.RoomProfile"/> object to be inserted.</param>
    /// <returns>
    /// The Id of the inserted <see cref="Share.Model.Profiles.RoomProfile"/>.
    /// </returns>
    public async Task<Guid> InsertAsync(Share.Model.Profiles.RoomProfile profile)
    {
        var profileData = ToProfileData(profile);
        profileData.Id = Guid.NewGuid();
        await _provider.InsertAsync(profileData);

        return profileData.Id;
    }

    /// <summary>
    /// Updates the existing Room profile.
    /// </summary>
    /// <param name="profile">The <see cref="Share.Model.Profiles.RoomProfile"/> object to be updated.</param>
    /// <returns>
    /// <c>true</c> if the updation was successful; <c>false</c> otherwise.
    /// </returns>
    public async Task<bool> UpdateAsync(Share.Model.Profiles.RoomProfile profile)
    {
        var profileData = ToProfileData(profile);
        return (await _provider.UpdateAsync([profileData])) > 0;
    }

    private Share.Model.Profiles.RoomProfile ToProfile(Dratavo.Mellerex.DataAccess.Ado.RoomProfileData profileData) =>
        new()
        {
            Id = profileData.Id,
            AllowPublicJoin = profileData.AllowPublicJoin ?? default,
            Name = profileData.Name
        };

    private Dratavo.Mellerex.DataAccess.Ado.RoomProfileData ToProfileData(Share.Model.Profiles.RoomProfile profile) =>
        new()
        {
            Id = profile.Id,
            AllowPublicJoin = profile.AllowPublicJoin,
            Name = profile.Name,
        };
}
