using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Security.Providers
{
    /// <summary>
    /// Looks up a token audience by name, such as "DefaultApiClient".
    /// </summary>
    public interface IAudienceDictionary
    {
        JwtAudience this[string name] { get; }
    }
}
