/*
 * Collection of generated-file entries that names id, the key property of
 * GeneratedFileConfigElement, as its unique id attribute.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Site.Portals.Models
{
    [ExcludeFromCodeCoverage]
    public class GeneratedFileConfigCollection : GenericConfigCollection<GeneratedFileConfigElement>
    {
        protected override string UniqueIdAttribute
        {
            get => "id";
        }
    }
}
