using System.Collections.Generic;

using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.Directories;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents the controller that handles all API calls related to the Directories module.
    /// </summary>
    [RoutePrefix("directories")]
    [Authorize]
    public interface IDirectoriesController
    {
        #region LDAP

        /// <summary>
        /// Gets a list of available LDAP connection names.
        /// </summary>
        [HttpGet]
        [Route("connections")]
        IEnumerable<string> GetLdapConnectionNames();

        /// <summary>
        /// Performs the search of LDAP entries in the directory and returns the matching results.
        /// </summary>
        /// <param name="directoryConnectionName">Active Directory connection name.</param>
        /// <param name="searchString">LDAP search string (regex - "tom*").</param>
        /// <param name="type">Search item type (user, group or both).</param>
        /// <param name="memberOf">
        /// For group based search, this allows to specify the list of groups for which the search is being carried out.
        /// This should specify the full path e.g. CN=SOMEGROUP,OU=SOMEPATH,DC=SOMEDOMAIN.
        /// </param>
        [HttpGet]
        [Route("{directoryConnectionName}/entries")]
        [Authorize]
        IEnumerable<DirectoryEntry> GetLdapEntities(string directoryConnectionName, [FromUri] string searchString, [FromUri] DirectorySearchType type = DirectorySearchType.Both, [FromUri] IReadOnlyCollection<string> memberOf = null);
        #endregion
    }
}
