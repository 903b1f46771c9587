/*
 * Builds token providers from loaded tokens: the full-session provider asynchronously, the
 * role-based provider synchronously. It also resolves a grant type from a host name.
 */
using Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Services;

internal interface IMobiControlTokenProviderFactory
{
    Task<IMobiControlTokenProvider> CreateProvider(IReadOnlyCollection<McToken> mcTokens);

    AssumeRoleTokenProvider CreateRoleBasedProvider(IReadOnlyCollection<McToken> mcTokens);

    Task<string> GetGrantTypeByHostName(string hostName);
}
