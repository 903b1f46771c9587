using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.DataAccess.Model;

namespace Dratavo.DorriRo.Framework.DataAccess
{
    /// <summary>
    /// Insert writes the generated id back into the passed object, and the GetAll methods return
    /// one item per row from the procedure, or an empty list when there are none.
    /// </summary>
    public interface IClientsDataProvider
    {
        /// <summary>
        /// Fetch all records from Clients.
        /// </summary>
        ICollection<ClientsData> GetAll();

        /// <summary>
        /// Fetch all records from Clients.
        /// </summary>
        Task<IEnumerable<ClientsData>> GetAllAsync();

        /// <summary>
        /// Adds new Client.
        /// </summary>
        void Insert(ClientsData value);
        /// <summary>
        /// Deletes Client with specified id.
        /// </summary>
        void Delete(Int32? id);
    }
}
