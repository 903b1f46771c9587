using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// The service entries of <see cref="ServiceConfigCollection"/>, keyed by name.
    /// </summary>
    public class ServiceConfigElementCollection : GenericConfigCollection<ServiceConfigSection>
    {
        protected override string UniqueIdAttribute => "name";
    }
}
