// Stand-in for the TorreRel identity provider's SDK (TorreRel.Resources), which no registry serves:
// the client of the authorization server's resources, with only the call the back end makes.
using System.Threading.Tasks;
using TorreRel.Resources.Model.ApplicationExtensionsMapping;

namespace TorreRel.Resources.Contracts.V1
{
    public interface IAuthorizationServerResourceManager
    {
        /// <summary>
        /// Adds, updates or removes the application extensions listed in the request.
        /// </summary>
        Task UpdateApplicationExtensionMapping(ApplicationExtensionsMappingRequest request);
    }
}
