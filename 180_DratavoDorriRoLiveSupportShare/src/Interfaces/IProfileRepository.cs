/*
 * Storage contract for any BaseProfile type. Lookup, update and delete are asynchronous and keyed
 * by Guid, and InsertAsync yields a Guid. Only GetDefault is synchronous.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface IProfileRepository<T> where T : BaseProfile
    {
        /// <summary>
        /// includeDefault is false unless the caller passes true.
        /// </summary>
        Task<IEnumerable<T>> GetAllAsync(bool includeDefault = false);
        T GetDefault();
        Task<T> GetAsync(Guid id);
        Task<Guid> InsertAsync(T profile);
        Task<bool> UpdateAsync(T profile);
        Task<bool> DeleteAsync(Guid id);
    }
}
