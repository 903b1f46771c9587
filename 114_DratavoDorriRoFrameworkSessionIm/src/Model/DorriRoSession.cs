/*
 * Holds a user's session and sends each token request either to the role-based provider or to the
 * full-session provider. A non-empty role token id is used only when a role provider exists;
 * otherwise requests fall through to the full-session path. The role provider is stored in the
 * captured constructor parameter, so a provider created later by AddRoleBasedToken stays for the
 * rest of the object's life. The expiration time changes only through ExtendSessionUntil.
 */
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Session.Extensions;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;
using Dratavo.DorriRo.Framework.Session.Implementation.Services;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Model;

/// <summary>
/// Holds one user's session with two optional token sources: full-session server tokens and
/// assumed-role tokens. Either provider may be null when the session was loaded with none of that
/// kind; the role provider is then created with the first role token added.
/// </summary>
internal class DorriRoSession(
    Guid id,
    Guid? publicUserId,
    IMobiControlTokenProvider mcTokenProvider,
    AssumeRoleTokenProvider assumeRoleTokenProvider,
    IMobiControlTokenProviderFactory tokenProviderFactory,
    IDateTimeProvider dateTimeProvider,
    string mcSessionId,
    string mcUserName,
    string mcUserDomain,
    DateTime creationTime,
    DateTime expirationTime) : IXSightSession
{
    public Guid Id { get; } = id;

    public Guid? UserId { get; } = publicUserId;

    public string MCSessionId { get; } = mcSessionId;

    /// <summary>
    /// Null when the session has no full-session provider. IsValid then reports the session as
    /// invalid unless a role token is being checked.
    /// </summary>
    public McToken DefaultToken => mcTokenProvider?.PrimaryToken;

    public string McUserName { get; } = mcUserName;

    public string McUserDomain { get; } = mcUserDomain;

    public DateTime CreationTime { get; } = creationTime;

    public DateTime ExpirationTime { get; private set; } = expirationTime;

    //this is normally/usually true
    public bool IsSetupPermissionRequired { get; set; } = true;

    /// <summary>
    /// The incoming list is split by kind, and each part goes only to its own provider. A kind
    /// whose provider is null is dropped, not renewed. The result lists the full-session tokens
    /// first, then the role-based ones.
    /// </summary>
    public async Task<IEnumerable<McToken>> RenewOrRemoveTokens(IReadOnlyList<McToken> tokenList)
    {
        var multiMcTokens = tokenList.GetFullSessionMcTokens();
        var roleBasedTokens = tokenList.GetRoleBasedTokens();

        var renewedRoleBasedTokens = assumeRoleTokenProvider != null
            ? await assumeRoleTokenProvider.RenewOrRemoveTokens(Id, roleBasedTokens)
            : Enumerable.Empty<McToken>();

        return mcTokenProvider != null
            ? (await mcTokenProvider.RenewOrRemoveTokens(Id, multiMcTokens)).Concat(renewedRoleBasedTokens)
            : renewedRoleBasedTokens;
    }

    public void ExtendSessionUntil(DateTime dateTime) => ExpirationTime = dateTime;

    /// <summary>
    /// Expiry is inclusive: a token issued at 10:00 with a 30-minute lifetime is still valid at
    /// exactly 10:30. If a role token id is given but no role provider exists, the default token is
    /// checked instead.
    /// </summary>
    public bool IsValid(string assumeRoleTokenId = null)
    {
        if (!string.IsNullOrEmpty(assumeRoleTokenId) && assumeRoleTokenProvider != null)
        {
            var roleBasedToken = assumeRoleTokenProvider.Tokens.TryGetValue(assumeRoleTokenId, out var token) ? token : null;
            return roleBasedToken != null && roleBasedToken.IssueTime + roleBasedToken.ExpiresIn >= dateTimeProvider.UtcNow;
        }

        return DefaultToken != null && DefaultToken.IssueTime + DefaultToken.ExpiresIn >= dateTimeProvider.UtcNow;
    }

    public Task<McToken> GetMobiControlToken(int mcConnectionId, string assumeRoleTokenId = null)
    {
        return assumeRoleTokenProvider != null
            && !string.IsNullOrEmpty(assumeRoleTokenId)
                ? assumeRoleTokenProvider.GetToken(assumeRoleTokenId)
                : mcTokenProvider.GetToken(mcConnectionId);
    }

    /// <summary>
    /// For a role token id, the result holds exactly one entry under the role provider's default
    /// connection id. The value is null if that id is not among its tokens.
    /// </summary>
    public Task<IReadOnlyDictionary<int, McToken>> GetAllMobiControlTokens(string assumeRoleTokenId = null)
    {
        if (!string.IsNullOrEmpty(assumeRoleTokenId) && assumeRoleTokenProvider != null)
        {
            var token = assumeRoleTokenProvider.Tokens.TryGetValue(assumeRoleTokenId, out var t) ? t : null;
            return Task.FromResult<IReadOnlyDictionary<int, McToken>>(
                new Dictionary<int, McToken> { { assumeRoleTokenProvider.DefaultConnectionId, token } });
        }

        return mcTokenProvider.GetAllTokens();
    }

    public IEnumerable<McToken> GetAllCachedMobiControlTokens()
    {
        // A missing provider adds nothing. The result lists full-session tokens first, then role
        // tokens, and SessionExtensions.ToData relies on this to persist both kinds.
        var assumeRoleTokens = assumeRoleTokenProvider == null ? new List<McToken>() : assumeRoleTokenProvider.Tokens.Values;
        var mcProviderTokens = mcTokenProvider == null ? new List<McToken>() : mcTokenProvider.Tokens.Values;

        return mcProviderTokens.Concat(assumeRoleTokens);
    }

    public Task AddRoleBasedToken(string tokenId, McToken token)
    {
        // The ??= creates an empty role provider on the first add and keeps it for later calls.
        return (assumeRoleTokenProvider ??= tokenProviderFactory.CreateRoleBasedProvider([])).AddToken(tokenId, token);
    }

    public Task RemoveRoleBasedToken(string tokenId)
    {
        // With no role provider there is nothing to remove, so a completed task is returned.
        return assumeRoleTokenProvider?.RemoveToken(tokenId) ?? Task.CompletedTask;
    }
}
