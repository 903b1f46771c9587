namespace Dratavo.Mellerex.Share.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.Mellerex.Share.Model.Profiles;

    /// <summary>
    /// Generic CRUD Operations for Profiles Table
    /// </summary>
    /// <typeparam name="T">Profile Repository Type</typeparam>
    public interface IProfileRepository<T> where T : BaseProfile
    {
        /// <summary>
        /// Get all available Profiles of type T
        /// </summary>
        /// <param name="includeDefault">set to true to return the default Profile</param>
        /// <returns>list of profiles of type T</returns>
        Task<IEnumerable<T>> GetAllAsync(bool includeDefault = false);

        /// <summary>
        /// Get Default profile of type T
        /// </summary>
        /// <returns>default profile of type T</returns>
        T GetDefault();

        /// <summary>
        /// Get A Profile of type T with the provided Id
        /// </summary>
        /// <typeparam name="T">Profile type</typeparam>
        /// <param name="id">Profile Id to Get</param>
        /// <returns>Profile of type T with the provided Id</returns>
        Task<T> GetAsync(Guid id);

        /// <summary>
        /// Insert a profile of type T
        /// </summary>
        /// <typeparam name="T">profile type</typeparam>
        /// <param name="profile">profile to insert</param>
        /// <returns>Inserted Profile Id</returns>
        Task<Guid> InsertAsync(T profile);

        /// <summary>
        /// Update a profile of type T
        /// </summary>
        /// <typeparam name="T">profile type</typeparam>
        /// <param name="profile">profile to update</param>
        /// <returns>True if update is successful, false otherwise</returns>
        Task<bool> UpdateAsync(T profile);

        /// <summary>
        /// Delete a profile of type T
        /// </summary>
        /// <typeparam name="T">profile type</typeparam>
        /// <param name="id">profile Id to delete</param>
        /// <returns>True if delete is successful, false otherwise</returns>
        Task<bool> DeleteAsync(Guid id);
    }
}
