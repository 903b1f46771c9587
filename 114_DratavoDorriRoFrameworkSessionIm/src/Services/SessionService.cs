using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Extensions;
using Dratavo.DorriRo.Framework.Session.Implementation.Converters;
using Dratavo.DorriRo.Framework.Session.Implementation.Model;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers.MobiControl;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Services;

/// <summary>    
/// Service responsible for managing DorriRo sessions, including caching and persisting sessions across multiple hosts.
/// Handles session creation, extension, removal, and retrieval. Manages token renewal and expiration logic, and provides
/// periodic cleanup to ensure session data consistency.
/// </summary>
internal class SessionService: ISessionService, IInternalSessionService, IDisposable
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(SessionService));

    // Grace time after MobiControl token expiration to trigger refresh. 
    private readonly TimeSpan m_tokenRenewalTime;
    private readonly TimeSpan m_tokenRefreshSleepInterval;
    private readonly ISessionDataProvider m_sessionDataProvider;
    private readonly IMobiControlClientProvider m_mobiControlClientProvider;
    private readonly IReadOnlyHostProvider m_hostProvider;
    private readonly IMobiControlTokenProviderFactory m_mobiControlTokenProviderFactory;
    private readonly IEncryptionKey m_encryptionKey;
    private readonly IDateTimeProvider m_dateTimeProvider;
    private readonly ConcurrentDictionary<Guid, DorriRoSession> m_cachedSessions = new();
    private readonly CancellationTokenSource m_cancellationTokenSource;
    private readonly ExpiredSessionHandler m_expiredSessionHandler;
    private readonly MobiControlTokenRenewalHandler m_mobiControlTokenRenewalHandler;

    /// <summary>
    /// Gets the total lifetime duration for user sessions.
    /// Defines how long a session remains valid after creation, used to determine expiration time for new and existing sessions.
    /// </summary>
    public TimeSpan SessionLifetime { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionService"/> class.
    /// Sets up session management, including lifetime, token renewal, caching, and background processing tasks.
    /// Initiates background tasks for session expiration and token renewal.
    /// </summary>
    /// <param name="authConfig">Configuration for authentication, including session lifetime and token renewal settings.</param>
    /// <param name="sessionDataProvider">Provider for managing session data in persistent storage.</param>
    /// <param name="mobiControlPublicClientProvider">Provider for MobiControl REST API clients.</param>
    /// <param name="hostProvider">Provider for retrieving host details, including host ID for session management.</param>
    /// <param name="mobiControlTokenProviderFactory">Factory for creating token providers to manage access tokens.</param>
    /// <param name="encryptionKey">Encryption key provider for securing session data.</param>
    /// <param name="dateTimeProvider">Provider for accessing the current date and time for session tracking.</param>
    public SessionService(
        OAuthConfigSection authConfig,
        ISessionDataProvider sessionDataProvider,
        IMobiControlClientProvider mobiControlPublicClientProvider,
        IReadOnlyHostProvider hostProvider,
        IMobiControlTokenProviderFactory mobiControlTokenProviderFactory,
        IEncryptionKey encryptionKey,
        IDateTimeProvider dateTimeProvider)
    {
        ArgumentNullException.ThrowIfNull(authConfig);
        m_encryptionKey = encryptionKey ?? throw new ArgumentNullException(nameof(encryptionKey));
        m_mobiControlClientProvider = mobiControlPublicClientProvider ?? throw new ArgumentNullException(nameof(mobiControlPublicClientProvider));
        m_sessionDataProvider = sessionDataProvider ?? throw new ArgumentNullException(nameof(sessionDataProvider));
        m_hostProvider = hostProvider ?? throw new ArgumentNullException(nameof(hostProvider));
        m_mobiControlTokenProviderFactory = mobiControlTokenProviderFactory ?? throw new ArgumentNullException(nameof(mobiControlTokenProviderFactory));
        m_dateTimeProvider = dateTimeProvider ?? throw new ArgumentNullException(nameof(dateTimeProvider));
        m_cancellationTokenSource = new CancellationTokenSource();
        // The session lifetime is read in seconds from the configuration. For example, 86400 gives
        // 24 hours.
        SessionLifetime = TimeSpan.FromSeconds(authConfig.ValraNixProvider.RefreshTokenExpireTimeInSeconds);
        // This grace interval is handed to the token renewal handler.
        m_tokenRenewalTime = TimeSpan.FromSeconds(authConfig.ValraNixProvider.McTokenGraceIntervalInSeconds);
        // The expired-session handler's wait interval uses the same setting as the session
        // lifetime, RefreshTokenExpireTimeInSeconds. With a value of 3600, sessions last one hour
        // and the handler is given a one-hour interval.
        m_tokenRefreshSleepInterval = TimeSpan.FromSeconds(authConfig.ValraNixProvider.RefreshTokenExpireTimeInSeconds);

        // Initialize responsibility handlers
        m_expiredSessionHandler = new ExpiredSessionHandler(
            m_cachedSessions,
            sessionDataProvider,
            hostProvider,
            dateTimeProvider,
            m_tokenRefreshSleepInterval);

        // This handler receives this service instance while the constructor is still running. The
        // loops that use it start only after the handler has been assigned.
        m_mobiControlTokenRenewalHandler = new MobiControlTokenRenewalHandler(
            hostProvider,
            sessionDataProvider,
            encryptionKey,
            this,
            dateTimeProvider,
            m_tokenRenewalTime);

        // Start background tasks
        _ = StartSessionManagementAsync();
        // Both background loops are started without being awaited, so the constructor returns
        // right away. The loops keep running until Dispose cancels the token source.
        _ = ProcessMcToken();
    }

    /// <summary>
    /// Retrieves a MobiControl service token for the specified connection ID.
    /// Validates the service console connection and returns a token used for MobiControl API requests.
    /// </summary>
    /// <param name="connectionId">The ID of the MobiControl connection to use.</param>
    /// <returns>A task that resolves to a <see cref="JsonWebTokenResponse"/> containing the service token and related token details.</returns>
    public Task<JsonWebTokenResponse> GetMcServiceToken(int connectionId)
        => m_mobiControlClientProvider.GetMcServiceToken(connectionId);

    /// <summary>
    /// Retrieves the MobiControl service token for the default connection.
    /// Ensures the default connection exists and returns the associated service token.
    /// </summary>
    /// <returns>A task that resolves to a <see cref="JsonWebTokenResponse"/> containing the default service token.</returns>
    public async Task<JsonWebTokenResponse> GetDefaultMcServiceToken()
    {
        var defaultConnectionId = m_mobiControlClientProvider.GetDefaultConnectionId();
        // The default connection id is read on every call, so a change to the default takes effect
        // at once.
        return await m_mobiControlClientProvider.GetMcServiceToken(defaultConnectionId);
    }

    /// <summary>
    /// Gets the MobiControl service session ID for the default connection.
    /// Returns the session ID as a string if available, otherwise returns null.
    /// </summary>
    /// <returns>A <see cref="Task{String}"/> that resolves to the MobiControl service session ID, or null if not found.</returns>
    public async Task<string> GetDefaultMcServiceSessionId()
    {
        var defaultConnectionId = m_mobiControlClientProvider.GetDefaultConnectionId();
        var sessionResponse = await m_mobiControlClientProvider.GetMcServiceSessionId(defaultConnectionId);
        // A null response yields null.
        return sessionResponse?.SessionId;
    }

    /// <summary>
    /// Creates a new DorriRo session with MobiControl tokens for the specified user and connection details.
    /// Initializes session management, including token providers, and associates the session with the current host.
    /// </summary>
    /// <param name="publicUserId">The unique public identifier of the user. Can be null if the user is not authenticated.</param>
    /// <param name="defaultMcConnectionId">The default MobiControl connection ID for the session.</param>
    /// <param name="mcSessionId">The MobiControl session identifier.</param>
    /// <param name="tokens">A collection of MobiControl tokens, including connection IDs, hostnames, and token details.</param>
    /// <param name="mcGrantType">The grant type used for MobiControl authentication.</param>
    /// <param name="mcUserName">The MobiControl username associated with the session.</param>
    /// <param name="mcUserDomain">The MobiControl user domain associated with the session.</param>
    /// <param name="requestHost">The host associated with the incoming request for context.</param>
    /// <param name="creationTime">The timestamp when the session is created.</param>
    /// <returns>
    /// A task that resolves to an <see cref="IXSightSession"/> object representing the newly created session.
    /// Throws an exception if token collection is null or empty.
    /// </returns>
    public async Task<IXSightSession> CreateSession(Guid? publicUserId, int defaultMcConnectionId, string mcSessionId, IList<Tuple<int, string, JsonWebTokenResponse>> tokens, string mcGrantType,
        string mcUserName, string mcUserDomain, string requestHost, DateTime creationTime)
    {
        ArgumentNullException.ThrowIfNull(tokens);
        // A null list throws ArgumentNullException and an empty list throws InvalidInputException,
        // so every session starts with at least one token.
        if (tokens.Count == 0)
        {
            throw new InvalidInputException($"Session for user {mcUserName} has no MobiControl tokens");
        }

        // The expiration time is counted from creationTime, not from the current time. For
        // example, a creation time of 10:00 with a lifetime of 3600 s gives 11:00.
        var expirationTime = creationTime.Add(SessionLifetime);

        var mcTokens = tokens.Select(entry =>
        {
            var connectionId = entry.Item1;
            var hostName = entry.Item2;
            var mcToken = entry.Item3.Token;
            var mcRefreshToken = entry.Item3.RefreshToken;
            var mcGrant = mcGrantType;
            // Each token's issue time is the current UTC time, not creationTime. Its lifespan
            // comes from ExpiresInSeconds, so a value of 1800 gives a token that lasts 30 minutes
            // from this moment.
            return new McToken(connectionId, hostName, mcToken, mcRefreshToken, DateTime.UtcNow, TimeSpan.FromSeconds(entry.Item3.ExpiresInSeconds), mcGrant);
        }).ToList();

        // Tokens are split into full-session and role-based groups, and each group gets its own
        // provider.
        var fullSessionTokens = mcTokens.GetFullSessionMcTokens();
        var roleBasedTokens = mcTokens.GetRoleBasedTokens();

        // A provider is built only when there are tokens of its kind. Otherwise it stays null, so
        // a session may hold a full-session provider, a role-based provider, or both.
        var mobiControlTokenProvider = fullSessionTokens.Count > 0
            ? await m_mobiControlTokenProviderFactory.CreateProvider(fullSessionTokens)
            : null;
        var roleBasedTokenProvider = roleBasedTokens.Count > 0
            ? m_mobiControlTokenProviderFactory.CreateRoleBasedProvider(roleBasedTokens)
            : null;

        //This ID can never be empty because BusinessIdentity will distinguish when user is Anonymous.
        var newSession = m_cachedSessions.GetOrAdd(Guid.NewGuid(), dorriRoSessionId =>
            new DorriRoSession(dorriRoSessionId, publicUserId, mobiControlTokenProvider, roleBasedTokenProvider, m_mobiControlTokenProviderFactory, m_dateTimeProvider, mcSessionId, mcUserName, mcUserDomain, creationTime, expirationTime));

        s_log.InfoFormat("Creating new session {0} for user id {1} ({2} - {3})", newSession.Id, newSession.UserId, newSession.CreationTime, newSession.ExpirationTime);

        // The session is cached before it is persisted. If persisting throws, the session stays in
        // this host's cache only.
        await AddOrUpdateSession(newSession);

        return newSession;
    }

    /// <summary>
    /// Extends the lifetime of a session by updating its expiration time and softly invalidating tokens
    /// to require MobiControl role-based permission authorization.
    /// </summary>
    /// <param name="sessionId">The unique identifier of the session to extend.</param>
    /// <param name="endSessionTime">The new expiration time to set for the session.</param>
    /// <param name="assumeRoleTokenId">The optional assume role token id to check if it's valid.</param>
    /// <returns>
    /// A task that resolves to true if the session is successfully extended; otherwise, false.
    /// Logs errors if the session is invalid or the token has expired.
    /// </returns>
    public async Task<bool> ExtendSessionUntil(Guid sessionId, DateTime endSessionTime, string assumeRoleTokenId = null)
    {
        var session = await InternalGetSessionById(sessionId);
        if (session != null)
        {
            if (session.IsValid(assumeRoleTokenId))
            {
                s_log.VerboseFormat("Extending session lifetime {0} until {1}", sessionId, endSessionTime);
                // The permission flag is set before the new expiry is saved. As a result, every
                // successful extension requires the role-based permission setup to run again.
                session.IsSetupPermissionRequired = true;
                session.ExtendSessionUntil(endSessionTime);
                await AddOrUpdateSession(session);
                return true;
            }

            // This line is reached when the session exists but IsValid rejects it for the given
            // assume-role token id. In that case the session is left unchanged and false is
            // returned.
            s_log.ErrorFormat("Primary MobiControl token for session {0} has expired", sessionId);
        }
        else
        {
            s_log.ErrorFormat("Failed to locate session {0} to extend time until {1}", sessionId, endSessionTime);
        }

        return false;
    }

    /// <summary>
    /// Retrieves an DorriRo session by its unique session ID.
    /// If the session is not in the cache, attempts to fetch it from the database.
    /// </summary>
    /// <param name="dorriRoSessionId">The unique identifier of the DorriRo session.</param>
    /// <returns>
    /// A task that resolves to an <see cref="IXSightSession"/> if found, or null if no session exists for the specified ID.
    /// </returns>
    public async Task<IXSightSession> GetSessionById(Guid dorriRoSessionId)
    {
        // This method is the same as InternalGetSessionById but returns the interface type.
        var session = await InternalGetSessionById(dorriRoSessionId);

        return session;
    }

    /// <summary>
    /// Removes a session by its unique session ID from the cache and persistent storage.
    /// </summary>
    /// <param name="sessionId">The unique identifier of the session to remove.</param>
    /// <param name="assumeRoleTokenId">Optional AssumeRole token ID to remove. If provided, removes only this role token instead of the entire session.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task RemoveSession(Guid sessionId, string assumeRoleTokenId = null)
    {
        // If removing a specific AssumeRole token, only remove that token
        if (!string.IsNullOrEmpty(assumeRoleTokenId))
        {
            var session = await InternalGetSessionById(sessionId);
            if (session == null)
            {
                return;
            }

            // Only the named role token is removed. The session survives while any cached
            // MobiControl token is still left in it.
            await session.RemoveRoleBasedToken(assumeRoleTokenId);

            // Check if there are still any tokens left in the session
            if (session.GetAllCachedMobiControlTokens().Any())
            {
                return; // Don't remove the session if it still has tokens
            }
        }

        // Remove the entire session (either no token ID specified, or this was the last token)
        m_cachedSessions.TryRemove(sessionId, out _);

        await m_sessionDataProvider.DeleteAsync([sessionId], CancellationToken.None);
    }

    /// <summary>
    /// Removes a session by user's public Id and from the database.
    /// </summary>
    /// <param name="userId">The public unique identifier of the user.</param>
    public async Task RemoveSessionsByUserId(Guid userId)
    {
        // Rows are deleted from storage before the cache is cleared. A failed delete therefore
        // leaves the cached sessions in place.
        await m_sessionDataProvider.DeleteSessionsByUserIdAsync(userId, CancellationToken.None);
        RemoveSessionsFromCacheByUserId(userId);
    }

    /// <summary>
    /// Removes a session by user's public Id from cache.
    /// </summary>
    /// <param name="userId">The public unique identifier of the user.</param>
    public void RemoveSessionsFromCacheByUserId(Guid userId)
    {
        // This query is lazy and only runs when RemoveSessionsFromDictionary enumerates it.
        // ConcurrentDictionary.Values returns a snapshot, so removing entries during that loop is
        // allowed.
        var sessions = m_cachedSessions.Values
            .Where(s => s.UserId == userId)
            .Select(s => s.Id);

        RemoveSessionsFromDictionary(sessions);
    }

    /// <summary>
    /// Retrieves the MobiControl session ID associated with the specified identity.
    /// </summary>
    /// <param name="identity">The identity containing the session information.</param>
    /// <returns>
    /// A task that resolves to the MobiControl session ID as a string if found; otherwise, null.
    /// </returns>
    public async Task<string> GetMobiControlSessionId(IIdentity identity)
    {
        var session = await GetSession(identity);

        return session?.MCSessionId;
    }

    /// <summary>
    /// Retrieves the MobiControl access token associated with the specified identity.
    /// Attempts to find the session in the local cache first, and falls back to querying the database.
    /// </summary>
    /// <param name="identity">The identity containing the session information.</param>
    /// <param name="assumeRoleTokenId">The optional assumed role token identifier to get the role-based MobiControl session access token.</param>
    /// <returns>
    /// A task that resolves to the MobiControl access token if found; otherwise, null.
    /// </returns>
    public async Task<string> GetDefaultMobiControlAccessToken(IIdentity identity, string assumeRoleTokenId = null)
    {
        // For service authentication, use the default MobiControl connection auth token
        var serviceClaim = identity.GetClaimValue("Service", false);
        // Identities with a Service claim always get the default connection's service token. No
        // DorriRo session is looked up for them.
        if (!string.IsNullOrEmpty(serviceClaim))
        {
            var serviceToken = await m_mobiControlClientProvider.GetMcServiceToken(m_mobiControlClientProvider.GetDefaultConnectionId());
            return serviceToken.Token;
        }

        var session = await GetSession(identity);
        if (session == null)
        {
            return null;
        }

        var defaultMcConnectionId = m_mobiControlClientProvider.GetDefaultConnectionId();
        var mcToken = await session.GetMobiControlToken(defaultMcConnectionId, assumeRoleTokenId);
        // The result is null when the session holds no token for the default connection.
        return mcToken?.AccessToken;
    }

    /// <summary>
    /// Retrieves all MobiControl access tokens associated with the specified identity.
    /// Includes tokens for all MobiControl host names in the session.
    /// </summary>
    /// <param name="identity">The identity containing the session information.</param>
    /// <param name="assumeRoleTokenId">The optional assumed role token identifier to get the role-based MobiControl session access token.</param>
    /// <returns>
    /// A task that resolves to a dictionary containing all MobiControl access tokens if found; otherwise, null.
    /// </returns>
    public async Task<IDictionary<int, string>> GetAllMobiControlAccessTokens(IIdentity identity, string assumeRoleTokenId = null)
    {
        var session = await GetSession(identity);
        if (session == null)
        {
            return null;
        }

        var tokens = await session.GetAllMobiControlTokens(assumeRoleTokenId);
        // A null token map yields null rather than an empty dictionary. Only the access token of
        // each entry is kept, keyed by connection id.
        return tokens?.ToDictionary(entry => entry.Key, entry => entry.Value.AccessToken);
    }

    /// <summary>
    /// Retrieves the MobiControl access token associated with the specified identity and connection ID.
    /// </summary>
    /// <param name="identity">The identity containing the session information.</param>
    /// <param name="connectionId">The MobiControl connection id.</param>
    /// <param name="assumeRoleTokenId">The optional assumed role token identifier to get the role-based MobiControl session access token.</param>
    /// <returns>
    /// A task that resolves to the token for the specified connection ID if found; otherwise, null.
    /// </returns>
    public async Task<string> GetMobicontrolAccessTokenByConnectionId(IIdentity identity, int connectionId, string assumeRoleTokenId = null)
    {
        var session = await GetSession(identity);
        if (session == null)
        {
            return null;
        }

        var mcToken = await session.GetMobiControlToken(connectionId, assumeRoleTokenId);
        return mcToken?.AccessToken;
    }

    /// <summary>
    /// Retrieves the default authentication (<see cref="JsonWebTokenResponse"/>) for the session's default MobiControl host name.
    /// </summary>
    /// <param name="identity">The user identity containing the session information.</param>
    /// <returns>
    /// A task that resolves to the default <see cref="JsonWebTokenResponse"/>, or null if not found.
    /// </returns>
    public async Task<JsonWebTokenResponse> GetDefaultMobiControlTokens(IIdentity identity)
    {
        var session = await GetSession(identity);
        // The expiry is cast to int, which drops fractional seconds. For example, 90.7 s is
        // returned as 90.
        if (session?.DefaultToken != null)
        {
            var token = session.DefaultToken;
            return new JsonWebTokenResponse
            {
                Token = token.AccessToken,
                RefreshToken = token.RefreshToken,
                ExpiresInSeconds = (int)token.ExpiresIn.TotalSeconds
            };
        }

        return null;
    }

    /// <summary>
    /// Retrieves the grant type for the specified host name.
    /// </summary>
    /// <param name="hostName">The name of the host for which to retrieve the grant type.</param>
    /// <returns>A task representing the asynchronous operation with the grant type (e.g., 'password') for the specified host name.</returns>
    public Task<string> GetGrantTypeByHostName(string hostName) => m_mobiControlTokenProviderFactory.GetGrantTypeByHostName(hostName);

    /// <summary>
    /// Determines whether password grant type is enabled for the specified host name.
    /// Returns true if the grant type is 'password', otherwise false.
    /// </summary>
    /// <param name="hostName">The name of the host for which to check the grant type.</param>
    /// <returns>A task representing the asynchronous operation with a boolean indicating if password grant type is enabled.</returns>
    public async Task<bool> IsPasswordGrantEnabled(string hostName)
    {
        // This is an exact, case-sensitive comparison, so "Password" returns false.
        return await GetGrantTypeByHostName(hostName) == "password";
    }

    /// <summary>
    /// Adds or updates a session in persistent storage.
    /// </summary>
    /// <param name="session">The session to add or update.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task AddOrUpdateSession(IXSightSession session)
    {
        var currentHost = m_hostProvider.CurrentHost;
        // Each save records the id of the host that wrote it and is converted with the encryption
        // key. The latest writer's host id therefore replaces the earlier one.
        var sessionData = session.ToData(currentHost.HostId, m_encryptionKey);
        await m_sessionDataProvider.SetAsync(sessionData, CancellationToken.None);
    }

    /// <summary>
    /// Disposes the resources used by the <see cref="SessionService"/> instance.
    /// Ensures proper cleanup of managed resources to prevent memory leaks.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="SessionService"/> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">
    /// Indicates whether to release both managed and unmanaged resources (true) or unmanaged resources only (false).
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
        // Cancel runs before Dispose so that both loops see the cancellation at their next check.
        // The null-conditional calls make a repeated Dispose a no-op for the cancel step.
        if (disposing)
        {
            // Dispose managed resources
            m_cancellationTokenSource?.Cancel();
            m_cancellationTokenSource?.Dispose();
        }
    }

    /// <summary>
    /// Retrieves the session associated with the specified user identity.
    /// </summary>
    /// <param name="identity">The user identity containing the session information.</param>
    /// <returns>
    /// A task that resolves to the session if found; otherwise, null.
    /// Returns null if the session ID is not a valid GUID or no session is found.
    /// </returns>
    public async Task<IXSightSession> GetSession(IIdentity identity)
    {
        var dorriRoSessionId = identity.GetClaimValue("DorriRoSessionId", false);
        // A missing claim, or one that is not a Guid, yields null without touching the cache or
        // storage.
        if (!string.IsNullOrEmpty(dorriRoSessionId) && Guid.TryParse(dorriRoSessionId, out var guid))
        {
            return await InternalGetSessionById(guid);
        }

        return null;
    }

    /// <summary>
    /// Checks if the specified session requires a user permission check.
    /// Returns true if the session exists and requires a permission check.
    /// </summary>
    /// <param name="sessionId">The unique identifier of the session.</param>
    /// <returns>True if the session exists and requires a permission check; otherwise, false.</returns>
    public bool IsSetupPermissionRequired(Guid sessionId) => m_cachedSessions.TryGetValue(sessionId, out var session) && session.IsSetupPermissionRequired;

    /// <summary>
    /// Resets session flag for all sessions to require permission check
    /// </summary>
    public void ResetAllSessionsPermissions()
    {
        // This changes cached sessions only; nothing is persisted. Sessions loaded later from
        // storage carry whatever flag was stored.
        foreach (var session in m_cachedSessions.Values)
        {
            session.IsSetupPermissionRequired = true;
        }
    }

    /// <summary>
    /// Updates the 'RequiresPermissionCheck' flag for all sessions belonging to the specified user.
    /// If <paramref name="requiresPermissionCheck"/> is <c>true</c>, marks all the user's sessions as requiring a permission check.
    /// If <paramref name="requiresPermissionCheck"/> is <c>false</c>, marks all the user's sessions as not requiring a permission check.
    /// </summary>
    /// <param name="userId">The ID of the user whose sessions need to be updated.</param>
    /// <param name="requiresPermissionCheck">Indicates whether the sessions require a permission check.</param>
    public void UpdateUserSessionRequirePermissionSetup(Guid userId, bool requiresPermissionCheck)
    {
        // Only sessions whose flag differs from the requested value are changed. ToList takes the
        // matches before the loop begins.
        foreach (var session in m_cachedSessions.Values.Where(s => s.UserId == userId && s.IsSetupPermissionRequired != requiresPermissionCheck).ToList())
        {
            session.IsSetupPermissionRequired = requiresPermissionCheck;
        }
    }

    /// <summary>
    /// Retrieves an DorriRo session by its unique session ID.
    /// First attempts to fetch from the session store cache, then falls back to persistent storage.
    /// </summary>
    /// <param name="sessionId">The unique identifier of the session.</param>
    /// <returns>
    /// A task that resolves to the session if found; otherwise, null.
    /// Fetches the session from storage and updates the cache if the session was not already cached.
    /// </returns>
    private async Task<DorriRoSession> InternalGetSessionById(Guid sessionId)
    {
        // On a cache miss the session is loaded from storage. TryAdd leaves an entry that another
        // caller added first, but this call still returns the instance it loaded.
        var exists = m_cachedSessions.TryGetValue(sessionId, out var session);
        if (!exists)
        {
            // Storage is queried with a null first argument and a single id. Only the first row
            // returned is used.
            var sessions = await m_sessionDataProvider.GetAsync(null, [sessionId], CancellationToken.None);
            var sessionData = sessions.FirstOrDefault();
            if (sessionData != null)
            {
                // The result is cast to DorriRoSession with "as", so any other IXSightSession type
                // becomes null here. The next line then reads its Id.
                session = (await sessionData.ToModel(m_dateTimeProvider, m_mobiControlTokenProviderFactory, m_encryptionKey)) as DorriRoSession;
                m_cachedSessions.TryAdd(session.Id, session);
            }
        }

        return session;
    }

    /// <summary>
    /// Periodically processes expired sessions and removes them if necessary.
    /// Runs in a background loop until the cancellation token is triggered.
    /// </summary>
    private async Task StartSessionManagementAsync()
    {
        // Cancellation is checked only between iterations. Task.Delay is given no token, so a
        // pending wait runs to the end before the loop exits.
        while (!m_cancellationTokenSource.IsCancellationRequested)
        {
            // Each handler decides how long to wait before its next pass by returning a delay.
            var sleepTime = await m_expiredSessionHandler.ProcessExpiredSessions();

            await Task.Delay(sleepTime);
        }
    }

    /// <summary>
    /// Periodically processes MobiControl tokens for session management and renewal.
    /// Runs in a background loop until the cancellation token is triggered.
    /// </summary>
    private async Task ProcessMcToken()
    {
        while (!m_cancellationTokenSource.IsCancellationRequested)
        {
            // The renewal handler likewise returns the delay until its next pass, based on the
            // grace time given to it.
            var sleepTime = await m_mobiControlTokenRenewalHandler.ProcessMobiControlTokenRenewals();

            await Task.Delay(sleepTime);
        }
    }

    /// <summary>
    /// Removes multiple sessions from the dictionary based on their unique session IDs.
    /// </summary>
    /// <param name="sessionIds">The collection of session IDs to remove.</param>
    private void RemoveSessionsFromDictionary(IEnumerable<Guid> sessionIds)
    {
        // Ids that are already gone are skipped silently by TryRemove.
        foreach (var sessionId in sessionIds)
        {
            m_cachedSessions.TryRemove(sessionId, out _);
        }
    }
}
