using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// The end points of one <see cref="RestApiConfigElement"/>, keyed by name.
    /// </summary>
    public class EndPointConfigElementCollection : GenericConfigCollection<EndPointConfigElement>
    {
        protected override string UniqueIdAttribute => "name";
    }
}
