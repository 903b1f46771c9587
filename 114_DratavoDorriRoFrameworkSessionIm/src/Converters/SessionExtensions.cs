/*
 * Turns stored session rows into live session objects and back. On load, every stored token is
 * decrypted and the tokens are split into full-session and role-based groups. Each group that is
 * not empty gets its own provider from the factory. On save, the session's cached tokens are
 * collected from both providers, encrypted and tagged with the session id and the host id.
 */
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;
using Dratavo.DorriRo.Framework.Session.Extensions;
using Dratavo.DorriRo.Framework.Session.Implementation.Model;
using Dratavo.DorriRo.Framework.Session.Implementation.Services;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Converters;

internal static class SessionExtensions
{
    public static async Task<IXSightSession> ToModel(
        this SessionData data,
        IDateTimeProvider dateTimeProvider,
        IMobiControlTokenProviderFactory tokenProviderFactory,
        IEncryptionKey encryptionKey)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (tokenProviderFactory == null)
        {
            throw new ArgumentNullException(nameof(tokenProviderFactory));
        }

        // ToList runs the conversion at once, so a null encryptionKey throws here as soon as any
        // token is present.
        var mcTokenModels = data.McTokens.Select(mcToken => mcToken.ToModel(encryptionKey)).ToList();
        var multiMcTokens = mcTokenModels.GetFullSessionMcTokens();

        // The full-session provider is only created when at least one full-session token exists.
        // Otherwise it stays null, and the session treats a null provider as having no tokens of
        // that kind.
        var mcTokenProvider = multiMcTokens.Count > 0
            ? await tokenProviderFactory.CreateProvider(mcTokenModels.GetFullSessionMcTokens())
            : null;

        // Role-based tokens get their own provider, which is created synchronously, unlike the
        // awaited full-session provider.
        var roleBasedTokens = mcTokenModels.GetRoleBasedTokens();
        var assumeRoleTokenProvider = roleBasedTokens.Count > 0
            ? tokenProviderFactory.CreateRoleBasedProvider(roleBasedTokens)
            : null;

        return new DorriRoSession(
            data.Id,
            data.UserId,
            mcTokenProvider,
            assumeRoleTokenProvider,
            tokenProviderFactory,
            dateTimeProvider,
            data.McSessionId,
            data.McUserName,
            data.McUserDomain,
            data.CreationTime,
            data.ExpirationTime);
    }

    /// <summary>
    /// The cast assumes the model is an DorriRoSession. Any other IXSightSession implementation
    /// makes the cast yield null and the call then fails.
    /// </summary>
    public static SessionData ToData(this IXSightSession model, int hostId, IEncryptionKey encryptionKey)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // The Select is deferred. Tokens are encrypted only when McTokens is enumerated later, and
        // they reflect the provider caches at that moment.
        var mcTokens = (model as DorriRoSession).GetAllCachedMobiControlTokens()
            .Select(entry => entry.ToData(model.Id, encryptionKey));

        return new SessionData
        {
            Id = model.Id,
            UserId = model.UserId,
            McSessionId = model.MCSessionId,
            HostId = hostId,
            McUserName = model.McUserName,
            McUserDomain = model.McUserDomain,
            CreationTime = model.CreationTime,
            ExpirationTime = model.ExpirationTime,
            McTokens = mcTokens
        };
    }
}
