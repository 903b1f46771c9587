/*
 * Collection of virtual-directory entries that names virtualPath, the key property of each
 * element, as its unique id attribute.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Site.Portals.Models
{
    [ExcludeFromCodeCoverage]
    public class VirtualDirectoryConfigCollection : GenericConfigCollection<VirtualDirectoryConfigElement>
    {
        protected override string UniqueIdAttribute
        {
            get => "virtualPath";
        }
    }
}
