namespace Dratavo.Mellerex.Share.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.Mellerex.Share.Model.Profiles;

    /// <summary>
    /// Service to manage Chat profiles
    /// </summary>
    /// <typeparam name="T">type of profile</typeparam>
    public interface IProfileService<T> where T : BaseProfile
    {
        /// <summary>
        /// Get all available profiles of type T
        /// </summary>
        /// <param name="includeDefault">set to true to return the default Profile</param>
        /// <returns>list of profiles of type T</returns>
        Task<IEnumerable<T>> GetAllAsync(bool includeDefault = false);

        /// <summary>
        /// Get the default profile of type T
        /// </summary>
        /// <returns>default profile of type T</returns>
        T GetDefault();

        /// <summary>
        /// Get profile with the provided Id
        /// </summary>
        /// <param name="id">profile id</param>
        /// <returns>Profile of type T</returns>
        Task<T> GetByIdAsync(Guid id);

        /// <summary>
        /// Create a new profile
        /// </summary>
        /// <param name="profile">profile object to be created</param>
        /// <returns>profile object</returns>
        Task<T> CreateProfileAsync(T profile);

        /// <summary>
        /// Update an existing profile
        /// </summary>
        /// <param name="profile">profile to be updated</param>
        /// <returns>true if update operation was successful</returns>
        Task<bool> UpdateProfileAsync(T profile);

        /// <summary>
        /// Delete an existing profile
        /// </summary>
        /// <param name="id">profile to be deleted</param>
        /// <returns>true if delete operation was successful</returns>
        Task<bool> DeleteProfileAsync(Guid id);
    }
}
