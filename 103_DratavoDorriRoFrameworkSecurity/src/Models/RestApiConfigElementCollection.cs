using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// The entries of <see cref="RestApiConfigCollection"/>, keyed by name.
    /// </summary>
    public class RestApiConfigElementCollection : GenericConfigCollection<RestApiConfigElement>
    {
        protected override string UniqueIdAttribute => "name";
    }
}
