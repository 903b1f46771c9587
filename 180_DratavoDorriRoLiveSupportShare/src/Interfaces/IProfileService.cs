/*
 * Service contract with nearly the same shape as IProfileRepository. The difference is that
 * CreateProfileAsync yields the profile itself rather than a Guid, while update and delete report
 * success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface IProfileService<T> where T : BaseProfile
    {
        Task<IEnumerable<T>> GetAllAsync(bool includeDefault = false);
        T GetDefault();
        Task<T> GetByIdAsync(Guid id);
        Task<T> CreateProfileAsync(T profile);
        Task<bool> UpdateProfileAsync(T profile);
        Task<bool> DeleteProfileAsync(Guid id);
    }
}
