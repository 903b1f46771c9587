// Stand-in for the TorreRel identity provider's SDK (TorreRel.Resources), which no registry serves:
// the body of an application-extensions mapping update.
using System.Collections.Generic;

namespace TorreRel.Resources.Model.ApplicationExtensionsMapping
{
    public class ApplicationExtensionsMappingRequest
    {
        public ApplicationExtensionsMappingRequest(IList<ApplicationExtension> applicationExtensions)
        {
            ApplicationExtensions = applicationExtensions;
        }

        public IList<ApplicationExtension> ApplicationExtensions { get; }
    }
}
