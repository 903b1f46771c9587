/*
 * Manages stored MC connection records. Reads go through the cache, and creations, edits and
 * deletions happen behind a system-admin check. It also talks to each connection's remote API and
 * its SQL database. Reads use ICacheStorage under the keys "Default", "All", the numeric id and
 * "Name." plus a name, and each method that writes a row clears the whole cache afterwards. Models
 * come from stored rows through ToModel, which gets the encryption key plus flags for an admin
 * caller and an internal service call; writes convert back through ToData. Token methods request
 * and refresh JWTs per connection and report failures in McTokenModel error fields rather than
 * exceptions. Integration methods turn database details into SQL connection strings for the
 * integration provider, which reads, writes or removes association data in that connection's
 * database.
 */
using log4net;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Properties;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    /// <summary>
    /// Implements IMcConnectionsProvider over three services: a data provider for stored rows, an
    /// integration provider for the connections' own databases, and a service factory for their
    /// remote APIs. Admin-only operations throw NotFoundException when the injected admin check
    /// rejects the caller.
    /// </summary>
    public class DefaultMcConnectionsProvider : IMcConnectionsProvider
    {
        /// <summary>
        /// Base text for both connection-string builders: Windows integrated authentication, turned
        /// off only when SQL login details are supplied.
        /// </summary>
        private const string IntegratedSecurity = "Integrated Security=True";
        /// <summary>
        /// Asks SqlClient for an encrypted connection whose server certificate is validated. Both
        /// builders start from this text, so every connection string built here carries these
        /// settings.
        /// </summary>
        private const string Encryption = "Encrypt=True;TrustServerCertificate=False";

        private static readonly ILog log = LogManager.GetLogger(typeof(DefaultMcConnectionsProvider));
        /// <summary>
        /// Id of the default connection, resolved once in the constructor. GetByIdAsync routes this
        /// id to the "Default" cache entry, and DeleteAsync and UpdateAsync refuse it. A default
        /// changed in storage later is not seen by this instance.
        /// </summary>
        private readonly int _defaultMcConnectionId;
        /// <summary>
        /// Decides whether an identity is a system administrator. Every admin gate and every
        /// ToModel call depends on its answer, and the constructor throws when it is null.
        /// </summary>
        private readonly Func<IIdentity, Task<bool>> _isSystemAdmin;

        public DefaultMcConnectionsProvider(
            IMcConnectionsDataProvider dataProvider,
            IMcIntegrationProvider integrationProvider,
            ClaimsPrincipal principal,
            IEncryptionKey encryptionKey,
            IMessenger messenger,
            IMcServiceFactory mcServiceFactory,
            ISessionService sessionService,
            IReadOnlyHostProvider hostProvider,
            ICacheStorage memoryCache,
            Func<IIdentity, Task<bool>> isSystemAdminFunc)
        {
            DataProvider = dataProvider;
            McIntegrationProvider = integrationProvider;
            CurrentPrincipal = principal;
            EncryptionKey = encryptionKey;
            Messenger = messenger;
            McServiceFactory = mcServiceFactory ?? throw new ArgumentNullException(nameof(mcServiceFactory));
            SessionService = sessionService;
            HostProvider = hostProvider;
            Cache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
            // Must come after the DataProvider assignment, because the resolver is built from that
            // provider.
            _defaultMcConnectionId = new DefaultMcConnectionIdResolver(DataProvider).DefaultMcConnectionId;
            _isSystemAdmin = isSystemAdminFunc ?? throw new ArgumentNullException(nameof(isSystemAdminFunc));
        }

        private IMcConnectionsDataProvider DataProvider { get; set; }

        private ClaimsPrincipal CurrentPrincipal { get; set; }

        /// <summary>
        /// Null when there is no principal or when its identity is not a ClaimsIdentity;
        /// IsInternalCall then yields false.
        /// </summary>
        private ClaimsIdentity CurrentIdentity => CurrentPrincipal?.Identity as ClaimsIdentity;

        private IMcIntegrationProvider McIntegrationProvider { get; set; }

        /// <summary>
        /// When set, GetMcTokenAsync and RefreshMcTokenAsync use this single client for every
        /// connection instead of building one through GetMcServiceClient. RefreshAsync always
        /// builds its own client.
        /// </summary>
        public IMcPublicService McPublicServiceClient { get; set; }

        private ISessionService SessionService { get; }

        private IEncryptionKey EncryptionKey { get; set; }

        private IMessenger Messenger { get; }

        private IMcServiceFactory McServiceFactory { get; }

        private IReadOnlyHostProvider HostProvider { get; }

        /// <summary>
        /// Rebuilt from the host provider's current URL on each access and fed into each REST
        /// configuration. An unparsable URL makes the Uri constructor throw UriFormatException.
        /// </summary>
        private Uri CurrentHostUri => new Uri(HostProvider.CurrentHost.Url);

        private ICacheStorage Cache { get; }

        /// <summary>
        /// Returns MC Connection with particular id.
        /// </summary>
        /// <param name="id">
        /// ID of MC connection.
        /// </param>
        /// <param name="includeDbPassword">
        /// Specify whether the database password should be included in the connection or not.
        /// Please note that database username is always shared. Passwords are only shared for administrators.
        /// </param>
        /// <returns>
        /// MC Connection.
        /// </returns>
        public async Task<McConnectionModel> GetByIdAsync(int id, bool includeDbPassword = false)
        {
            log.TraceBegin();

            // Reads the row, throws NotFoundException when it is absent, and builds the model with
            // the caller's admin and internal-call flags and includeDbPassword. The fourth
            // argument, which GetDefaultMcConnectionAsync fills with its isLocalCall, is false
            // here.
            async Task<McConnectionModel> GetMcConnectionByIdAsync(int id)
            {
                var mcConnectionData = await DataProvider.GetAsync(id);

                if (mcConnectionData == null)
                {
                    throw new NotFoundException(
                        string.Format(
                            CultureInfo.InvariantCulture, "The MC Connection with Id: '{0}' was not found.", id));
                }

                return mcConnectionData.ToModel(EncryptionKey, await _isSystemAdmin(CurrentIdentity), IsInternalCall(), false, includeDbPassword);
            }

            McConnectionModel model;

            // The default id is served through GetDefaultMcConnectionAsync and its "Default" cache
            // entry, so includeDbPassword does not reach that path.
            if (id == this._defaultMcConnectionId)
            {
                model = await GetDefaultMcConnectionAsync();
            }
            else
            {
                // A request that includes the password skips the cache and reads the row every
                // time. Other requests share a cache entry keyed by the id text, so id 7 uses the
                // key "7". The cached object is cast with as, so an entry of another type yields
                // null.
                model = includeDbPassword
                    ? await GetMcConnectionByIdAsync(id)
                    : (await Cache.GetOrCreateAsync($"{id}", async key => await GetMcConnectionByIdAsync(id))) as McConnectionModel;
            }

            log.DebugFormat("Got MC Connection with Id: {0}, Model: '{1}'", id, model);

            log.TraceEnd();

            return model;
        }

        /// <summary>
        /// Returns the raw stored row rather than a model, with no admin check and no cache. A
        /// missing id throws NotFoundException.
        /// </summary>
        public async Task<McConnectionsData> GetMcDataWithDbCredentialsAsync(int id)
        {
            log.TraceBegin();

            var mcConnectionData = await DataProvider.GetAsync(id);

            if (mcConnectionData == null)
            {
                throw new NotFoundException(
                    string.Format(
                        CultureInfo.InvariantCulture, "The MC Connection with Id: '{0}' was not found.", id));
            }

            log.DebugFormat(
                        "Got MC Connection with Id: {0}", id);

            log.TraceEnd();
            return mcConnectionData;

        }

        /// <summary>
        /// Returns MC Connection with particular Name.
        /// </summary>
        /// <param name="connectionName">
        /// Connect name of MC connection.
        /// </param>
        /// <returns>
        /// MC Connection.
        /// </returns>
        public async Task<McConnectionModel> GetByNameAsync(string connectionName)
        {
            log.TraceBegin();

            // An empty name is rejected with ArgumentNullException, just like a null one.
            if (string.IsNullOrEmpty(connectionName))
            {
                throw new ArgumentNullException(nameof(connectionName));
            }

            async Task<McConnectionModel> getMcConnectionByNameAsync(string key)
            {
                // Zero rows throw NotFoundException. More than one row with the name makes Single
                // throw InvalidOperationException.
                var mcConnectionData = (await DataProvider.GetByConnectionNameAsync(connectionName)).ToList();
                if (!mcConnectionData.Any())
                {
                    throw new NotFoundException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "The MC Connection with Name: '{0}' was not found.",
                            connectionName));
                }

                var model = mcConnectionData.Single().ToModel(EncryptionKey, await _isSystemAdmin(CurrentIdentity), IsInternalCall());
                log.DebugFormat(
                    "Got MC Connection with Id: {0}, Name: '{1}'",
                    model.Id,
                    model.ConnectionName);

                log.TraceEnd();
                return model;
            }

            // Names are cached under "Name." plus the name, for example "Name.Branch". This keeps
            // them apart from the bare numeric keys used by GetByIdAsync.
            return await Cache.GetOrCreateAsync($"Name.{ connectionName }", getMcConnectionByNameAsync)
                as McConnectionModel;
        }

        /// <summary>
        ///     Returns Default MC Connection.
        /// </summary>
        /// <returns>
        ///     Default MC Connection
        /// </returns>
        public async Task<McConnectionModel> GetDefaultMcConnectionAsync(bool isLocalCall = false)
        {
            log.TraceBegin();

            async Task<McConnectionModel> getMcConnectionAsync(string key)
            {
                // SingleOrDefault throws InvalidOperationException when more than one row is
                // flagged default; no default row gives NotFoundException below.
                var mcConnectionData =
                    (await DataProvider.GetByIsDefaultAsync(true)).SingleOrDefault();

                if (mcConnectionData == null)
                {
                    throw new NotFoundException(
                        "The Default MC Connection is not found.");
                }

                var model = mcConnectionData.ToModel(EncryptionKey, await _isSystemAdmin(CurrentIdentity), IsInternalCall(), isLocalCall);
                log.TraceEnd();
                return model;
            }

            // Cached under the fixed key "Default". AddAsync, DeleteAsync and the update methods
            // clear it along with every other entry.
            return await Cache.GetOrCreateAsync("Default", getMcConnectionAsync) as McConnectionModel;
        }

        /// <summary>
        /// Returns list of all MC Connections.
        /// </summary>
        /// <returns>
        /// List of all MC Connections.
        /// </returns>
        public async Task<IEnumerable<McConnectionModel>> GetAllAsync(IEnumerable<string> excludeIds = null)
        {
            log.TraceBegin();

            // Both flags are computed before the cache lookup so the factory below can capture
            // them. They are used only when the "All" entry has to be built.
            var isSystemAdmin = await _isSystemAdmin(CurrentIdentity);
            var isInternalCall = IsInternalCall();

            async Task<List<McConnectionModel>> GetAllMcConnectionsAsync(string key)
            {
                var models = new List<McConnectionModel>();
                var mcConnectionsData = await DataProvider.GetAllAsync();
                foreach (var connection in mcConnectionsData)
                {
                    models.Add(connection.ToModel(EncryptionKey, isSystemAdmin, isInternalCall));
                }

                log.DebugFormat("Got {0} MC Connections from database", models.Count);

                log.TraceEnd();
                return models;
            }

            // The whole list lives under the single key "All". Exclusions are applied afterwards,
            // so one cached list serves every set of exclusions.
            var result = await Cache.GetOrCreateAsync("All", GetAllMcConnectionsAsync) as List<McConnectionModel>;

            // Each excluded id that parses as an integer removes that connection, and other
            // strings are skipped. For example, excludeIds of "3" and "x" drops Id 3 and ignores
            // "x". Each pass builds a new list with ToList, so the list returned by the cache is
            // not filtered in place.
            if (excludeIds != null)
            {
                foreach (var id in excludeIds)
                {
                    if (int.TryParse(id, out var parsedId))
                    {
                        result = result.Where(n => n.Id != parsedId).ToList();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Passes the principal's identity as any IIdentity. The other call sites pass
        /// CurrentIdentity, which is null for identities that are not a ClaimsIdentity.
        /// </summary>
        private Task<bool> IsSystemAdminAsync() => _isSystemAdmin(CurrentPrincipal?.Identity);

        /// <summary>
        /// A call counts as internal when the identity has a claim of type "Service" with the value
        /// "Account". A missing identity counts as not internal.
        /// </summary>
        private bool IsInternalCall()
            => CurrentIdentity?.HasClaim("Service", "Account") ?? false;

        public async Task ValidateConnection(McConnectionModel newConnection)
        {
            // Checks a new or edited connection against the stored ones and throws on the first
            // problem. The order is: admin check (NotFoundException), null model, empty name or
            // access URL, then conflicts with the other rows.
            if (!await IsSystemAdminAsync())
            {
                log.Error("Current user doesn't have enough privileges for this operation.");
                throw new NotFoundException();
            }

            if (newConnection is null)
            {
                throw new ArgumentNullException(nameof(newConnection));
            }

            if (string.IsNullOrEmpty(newConnection.ConnectionName))
            {
                throw new ArgumentException(nameof(newConnection.ConnectionName));
            }

            if (string.IsNullOrEmpty(newConnection.AccessUrl))
            {
                throw new ArgumentException(nameof(newConnection.AccessUrl));
            }

            // The connection's own row is left out by Id, so an edit does not collide with itself.
            // A new connection whose Id matches no row is compared against all rows.
            McConnectionsData[] existingConnectionsDb = (await DataProvider.GetAllAsync())
                .Where(c => c.Id != newConnection.Id)
                .ToArray();

            // With no other rows there is nothing to collide with, so the method returns here.
            if (existingConnectionsDb.Length == 0)
            {
                return;
            }

            // Only one connection may be default: a default candidate fails when another row is
            // already default.
            if (newConnection.IsDefault && existingConnectionsDb.Any(c => c.IsDefault))
            {
                throw new InvalidInputException(Resources.AddMcConnection_DefaultConnectionExists);
            }

            // Names compare ordinally and case-insensitively, so "Main" conflicts with "main".
            if (existingConnectionsDb.Any(c => c.ConnectionName.Equals(newConnection.ConnectionName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture, Resources.AddMcConnection_ConnectionWithSameNameExists));
            }

            // The access URL must first be accepted by UriBuilder. A match picks the first
            // conflicting row so that its name can go into the message.
            ValidateUrl(newConnection.AccessUrl);
            McConnectionsData connectionDb = existingConnectionsDb.FirstOrDefault(c => AreUrlsTheSame(c.AccessUrl, newConnection.AccessUrl));
            if (connectionDb != null)
            {
                throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture, Resources.AddMcConnection_ConnectionWithSameAccessUrlExists, connectionDb.ConnectionName));
            }

            // The local access URL is optional. When given, it gets the same format check and is
            // compared only against the other rows' local URLs.
            if (!string.IsNullOrEmpty(newConnection.LocalAccessUrl))
            {
                ValidateUrl(newConnection.LocalAccessUrl);
                connectionDb = existingConnectionsDb.FirstOrDefault(c => AreUrlsTheSame(c.LocalAccessUrl, newConnection.LocalAccessUrl));
                if (connectionDb != null)
                {
                    throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture, Resources.AddMcConnection_ConnectionWithSameLocalAccessUrlExists, connectionDb.ConnectionName));
                }
            }
        }

        public async Task CheckMobiControlNotLinkedToAnotherInstance(DatabaseConnectionModel mcConnection, string saAssistUri)
        {
            // Reads, from the target database, the URL this MC instance is linked to. It throws
            // InvalidInputException unless that URL is empty or has the same host as saAssistUri.
            string dbConnectionString = ToSqlConnectionString(mcConnection);
            string linkedToUri;

            try
            {
                linkedToUri = await McIntegrationProvider.GetHelpDeskUrlAsync(dbConnectionString);

                // An empty result means the database records no link, so the connection may be
                // added.
                if (string.IsNullOrEmpty(linkedToUri))
                {
                    return;
                }
            }
            catch (SqlException ex)
            {
                // A SQL failure reports its error number as formatted by SqlErrorCodeFormatter,
                // and any other failure reports its message. Both become InvalidInputException.
                throw new InvalidInputException(
                    string.Format(
                        Resources.AddMcConnection_FailedToCheckMcConnectionDbError,
                        SqlErrorCodeFormatter.SqlErrorToString(ex.Number)));
            }
            catch (Exception ex)
            {
                throw new InvalidInputException(
                    string.Format(
                        Resources.AddMcConnection_FailedToCheckMcConnection,
                        ex.Message));
            }

            // Only hosts are compared, case-insensitively; scheme, port and path play no part.
            // UriBuilder also accepts a bare host name by adding the http scheme.
            if (!ParseUri(linkedToUri, out var linkedInstance))
            {
                log.Error("Failed to parse URI " + linkedToUri);
                throw new InvalidInputException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.AddMcConnection_AlreadyLinkedToAnotherDorriro,
                        linkedToUri));
            }

            log.Debug($"MobiControl instance is linked to {linkedToUri} ({linkedInstance})");

            // An unparsable saAssistUri fails this test too and falls through to the throw below.
            if (ParseUri(saAssistUri, out var thisInstance)
                && string.Equals(linkedInstance, thisInstance, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            throw new InvalidInputException(
                string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.AddMcConnection_AlreadyLinkedToAnotherDorriro,
                    linkedInstance));
        }

        /// <summary>
        /// Adds new MC Connection to database.
        /// </summary>
        /// <param name="newConnection">
        /// Model to be added.
        /// </param>
        /// <param name="userId">
        /// Who adds the MC Connection.
        /// </param>
        /// <returns>
        /// Just added MC Connection.
        /// </returns>
        public async Task<McConnectionModel> AddAsync(McConnectionModel newConnection, Guid userId, string mcLicense = null)
        {
            log.TraceBegin();

            // Non-admins are rejected with NotFoundException before anything is written.
            var isSystemAdmin = await IsSystemAdminAsync();
            if (!isSystemAdmin)
            {
                log.Error("Current user doesn't have enough privileges for this operation.");
                throw new NotFoundException();
            }

            // The secret to store is copied from ClientSecret before ToData converts the model for
            // insertion.
            newConnection.StoreClientSecret = newConnection.ClientSecret;

            // The row count from the insert is only logged. The new Id is obtained by reading the
            // row back by name below.
            var affectedRows = await DataProvider.InsertAsync(newConnection.ToData(EncryptionKey), userId, mcLicense);

            async Task<McConnectionModel> GetMcConnectionByNameAsync(string key)
            {
                var data = (await DataProvider.GetByConnectionNameAsync(newConnection.ConnectionName)).ToList();
                if (!data.Any())
                {
                    throw new NotFoundException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "The just created MC Connection with Name: '{0}' was not found.",
                            newConnection.ConnectionName));
                }

                var model = data.Single().ToModel(EncryptionKey, isSystemAdmin, IsInternalCall());
                log.DebugFormat(
                    "Added MC Connection with Id: {0}, Name: '{1}'. Total affected rows: {2}",
                    model.Id,
                    model.ConnectionName,
                    affectedRows);
                return model;
            }

            // Reads the inserted row back by name so that the returned model carries the generated
            // Id. Single throws if the name now matches several rows. The cache is cleared after
            // this read.
            var mcConnection = await GetMcConnectionByNameAsync(newConnection.ConnectionName);
            Cache.Clear();

            log.TraceEnd();

            return mcConnection;
        }

        /// <summary>
        /// Deletes existing MC Connection from database.
        /// </summary>
        /// <param name="id">
        /// Id of the MC Connection to be deleted.
        /// </param>
        /// <param name="doMcDbCleanup">
        /// Whether the integration data is removed from the MobiControl database as well.
        /// </param>
        public async Task DeleteAsync(int id, bool doMcDbCleanup)
        {
            log.TraceBegin();

            if (!await IsSystemAdminAsync())
            {
                log.Error("Current user doesn't have enough privileges for this operation.");
                throw new NotFoundException();
            }

            // The default connection cannot be deleted.
            if (id == _defaultMcConnectionId)
            {
                throw new InvalidInputException(
                      Resources.MCConnections_UpdateDefaultMC_Error);
            }

            // The row is read before deletion because the cleanup below needs its server, database
            // name, credentials and ClientId after the row is gone.
            var connectionToDelete = await DataProvider.GetAsync(id);

            // An unknown id is logged, and the method returns without error and without clearing
            // the cache.
            if (connectionToDelete == null)
            {
                log.Error($"DeleteAsync: connection id = {id} not found");
                return;
            }

            await DataProvider.DeleteAsync(id);

            // Cleanup of integration data in the connection's own database runs after the local
            // delete. Its failures are logged and swallowed, so the delete stands either way.
            if (doMcDbCleanup)
            {
                try
                {
                    string connectionString = ToSqlConnectionString(connectionToDelete);
                    await McIntegrationProvider.CleanUpMcIntegrationInfoAsync(connectionString, connectionToDelete.ClientId);
                }
                catch (Exception ex)
                {
                    // ignore cleanup exceptions
                    log.Error($"DeleteAsync: failed to clean up MobiControl DB: {ex}");
                }
            }

            Cache.Clear();

            log.DebugFormat("The MC Connection with Id: {0} has been removed from database.", id);

            log.TraceEnd();
        }

        /// <summary>
        /// Updates existing MC Connection.
        /// </summary>
        /// <param name="updateConnection">
        /// Model to be updates.
        /// </param>
        /// <param name="userId">
        /// Who updates the MC Connection.
        /// </param>
        /// <returns>
        /// Just updates MC Connection, * <see cref="Task"/> represents the asynchronous operation.
        /// </returns>
        public async Task<McConnectionModel> UpdateAsync(McConnectionModel updateConnection, Guid userId)
        {
            log.TraceBegin();

            var isSystemAdmin = await IsSystemAdminAsync();
            if (!isSystemAdmin)
            {
                log.Error("Current user doesn't have enough privileges for this operation.");
                throw new NotFoundException();
            }

            if (updateConnection is null)
            {
                throw new ArgumentNullException(nameof(updateConnection));
            }

            // The default connection cannot be edited through this method.
            if (updateConnection.Id == _defaultMcConnectionId)
            {
                throw new InvalidInputException(
                      Resources.MCConnections_UpdateDefaultMC_Error);
            }

            // The current stored row. Several of its values override or fill in the incoming model
            // below.
            var updated = await DataProvider.GetAsync(updateConnection.Id);
            if (updated == null)
            {
                throw new NotFoundException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "The requested for removing MC Connection with Id: {0} is not exists in the database.",
                        updateConnection.Id));
            }

            var isInternalCall = IsInternalCall();
            var existingMcConnectionModel = updated.ToModel(EncryptionKey, isSystemAdmin, isInternalCall);

            // ClientId always comes from storage, and DbPassword falls back to the stored value
            // when the caller sends none.
            updateConnection.ClientId = existingMcConnectionModel.ClientId;
            updateConnection.DbPassword ??= updated.DbPwd;
            updateConnection.StoreClientSecret = existingMcConnectionModel.StoreClientSecret;
            // McVersion is taken from storage, not from the caller. A stored "1.2.3" parses to a
            // Version, while an empty or unparsable value becomes null.
            updateConnection.McVersion = !string.IsNullOrEmpty(updated.McVersion)
                && Version.TryParse(updated.McVersion, out var mcVersion)
                    ? mcVersion : null;

            // The stored secret is kept unless UpdateClientSecret is set, in which case
            // ClientSecret replaces it. A caller editing other fields therefore leaves the secret
            // as it was.
            updateConnection.StoreClientSecret = updateConnection.UpdateClientSecret
                ? updateConnection.ClientSecret
                : updateConnection.StoreClientSecret;

            // The row is written with the Id column argument, whereas the single-field updates
            // below pass complemented column flags. The row count is only logged.
            var affectedRows = await DataProvider.UpdateAsync(updateConnection.ToData(EncryptionKey), userId, McConnectionsDataColumns.Id);

            // Read back after writing so that the returned model reflects what storage holds.
            McConnectionsData updatedDbEntity = await DataProvider.GetAsync(updateConnection.Id);
            if (updatedDbEntity == null)
            {
                throw new NotFoundException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "The updating of MC Connection with Name: '{0}' has been failed.",
                        updateConnection.ConnectionName));
            }

            var updatedModel = updatedDbEntity.ToModel(EncryptionKey, isSystemAdmin, isInternalCall);
            log.DebugFormat(
                "Updated MC Connection with Id: {0}, Name: '{1}'. Total affected rows: {2}.",
                updatedModel.Id,
                updatedModel.ConnectionName,
                affectedRows);

            log.TraceEnd();
            Cache.Clear();

            return updatedModel;
        }

        /// <summary>
        /// Updates existing MC Connection''s MC Version.
        /// </summary>
        /// <param name="id">Id of the MC Connection.</param>
        /// <param name="mcVersion">MC Version to be stored.</param>
        /// <param name="userId">
        /// Who updates the MC Connection.
        /// </param>
        /// <returns>Updated MC Connection.</returns>
        public async Task<McConnectionModel> UpdateMcVersionAsync(int id, Version mcVersion, Guid userId)
        {
            log.TraceBegin();

            bool isUpdated = false;
            // A null version is stored as null; otherwise Version.ToString gives text such as
            // "1.2.3".
            string newValue = mcVersion?.ToString();
            // Goes through GetByIdAsync, so it may use a cached model; that model is converted
            // back to a row for writing.
            McConnectionModel updatedConnection = await GetByIdAsync(id);
            McConnectionsData data = updatedConnection.ToData(EncryptionKey);

            // Writes only when the text differs, ignoring case. Equal values skip the write, the
            // event and the cache clear.
            if (!string.Equals(data.McVersion, newValue, StringComparison.OrdinalIgnoreCase))
            {
                data.McVersion = newValue;
                // Passes the bitwise complement of the McVersion column flag to the data provider.
                await DataProvider.UpdateAsync(data, userId, ~McConnectionsDataColumns.McVersion);
                isUpdated = true;
            }

            bool isSystemAdmin = await _isSystemAdmin(CurrentIdentity);
            bool isInternalCall = IsInternalCall();
            // The returned model is rebuilt from the row in memory, not read back from storage.
            updatedConnection = data.ToModel(EncryptionKey, isSystemAdmin, isInternalCall);

            if (isUpdated)
            {
                // The change is published as "McConnection.Updated" with the connection Id, but
                // only when a messenger was injected.
                if (Messenger != null)
                {
                    await Messenger.PublishAsync("McConnection.Updated", updatedConnection.Id);
                }

                Cache.Clear();
            }

            log.TraceEnd();

            return updatedConnection;
        }

        /// <summary>
        /// Refreshes MC token.
        /// </summary>
        /// <param name="id">
        /// Id of MC Connection.
        /// </param>
        /// <param name="mcTokens">
        /// List of MC > MC Token.
        /// </param>
        /// <param name="userId">
        /// Who updates the MC Connection.
        /// </param>
        /// <returns>
        /// Refreshed MC Connection.
        /// </returns>
        public async Task<McConnectionModel> RefreshAsync(
            int id,
            Dictionary<string, string> mcTokens,
            Guid userId)
        {
            log.TraceBegin();

            // Reads the connection and finds a token for it. With a token, it asks the remote
            // service for the product version and stores that version when it changed.
            McConnectionModel mcConnection = await GetByIdAsync(id);

            var mcService = GetMcServiceClient(mcConnection);

            string token = null;
            // Tokens are keyed by the Id as invariant text, for example "5" for Id 5. A null
            // dictionary leaves token null.
            mcTokens?.TryGetValue(mcConnection.Id.ToString(CultureInfo.InvariantCulture), out token);
            // The session's default access token is used as a fallback, but only for the default
            // connection and only when the identity carries a session id claim.
            if (string.IsNullOrEmpty(token) && mcConnection.IsDefault && CurrentPrincipal.Identity.HasSessionIdClaim())
            {
                token = SessionService != null ? await SessionService.GetDefaultMobiControlAccessToken(CurrentPrincipal.Identity) : null;
            }

            // Without a token nothing is contacted, and the connection is returned as read.
            if (!string.IsNullOrEmpty(token))
            {
                mcService.Connection.ApplyToken(token);

                System.Version mcVersion = null;
                // Any exception from GetServers is caught and logged.
                try
                {
                    var servers = await mcService.GetServers();
                    // A ProductVersion that does not parse leaves mcVersion null, as does any
                    // exception caught below.
                    Version.TryParse(servers.ProductVersion, out mcVersion);
                }
                catch (Exception ex)
                {
                    log.Info("Failed to retrieve MC version, possible permissions issue?, Exception = " + ex.Message);
                }

                // UpdateMcVersionAsync runs only for a parsed version that differs from the stored
                // one, so an unchanged version publishes no event.
                if (mcVersion != null && mcVersion != mcConnection.McVersion)
                {
                    mcConnection = await UpdateMcVersionAsync(mcConnection.Id, mcVersion, userId);
                }
            }

            log.TraceEnd();

            return mcConnection;
        }

        /// <summary>
        /// Update the friendly name only.
        /// </summary>
        /// <param name="id">
        /// The mc connection id.
        /// </param>
        /// <param name="updateConnection">
        /// Model Connection to be updated.
        /// </param>
        /// <param name="userId">
        /// Update userId.
        /// </param>
        /// <returns>
        /// Just updates MC Connection.
        /// </returns>
        public async Task<MCIntegrateConfiguration> UpdateMcConnectionNameAsync(int id, MCIntegrateConfiguration updateConnection, Guid userId)
        {
            log.TraceBegin();

            if (!await IsSystemAdminAsync())
            {
                log.Error("Current user doesn't have enough privileges for this operation.");
                throw new NotFoundException();
            }

            if (updateConnection == null)
            {
                throw new ArgumentNullException(nameof(updateConnection));
            }

            // checking if new name is dupliate or not
            var duplicateName = await DataProvider.GetByConnectionNameAsync(updateConnection.MCConnectionName);
            // Any row with the new name blocks the rename, including this connection's own row.
            // Renaming to the current name therefore fails as well.
            if (duplicateName.Any())
            {
                throw new InvalidInputException(Resources.MCConnection_DuplicateName_Error);
            }

            // GetByIdAsync itself throws NotFoundException for an unknown id, and it serves the
            // default id from the "Default" entry.
            McConnectionModel existingConnection = await GetByIdAsync(id);
            if (existingConnection == null)
            {
                throw new NotFoundException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "The MC Connection with Id: '{0}' was not found.",
                        id));
            }

            existingConnection.ConnectionName = updateConnection.MCConnectionName;

            // Writes with the complement of the ConnectionName column flag.
            await DataProvider.UpdateAsync(
                existingConnection.ToData(EncryptionKey),
                userId,
                ~McConnectionsDataColumns.ConnectionName);

            Cache.Clear();
            log.TraceEnd();
            // Returns the caller's own object, not a model read back from storage.
            return updateConnection;
        }

        /// <summary>
        /// Provides the list of tokens from all MobiControl instances.
        /// </summary>
        /// <param name="accountCredential">Account credentials.</param>
        /// <returns>List of tokens from all MobiControl instances.</returns>
        public async Task<IEnumerable<McTokenModel>> GetMcTokensAsync(AccountCredentialModel accountCredential)
        {
            log.TraceBegin();

            if (accountCredential == null)
            {
                throw new ArgumentNullException(nameof(accountCredential));
            }

            List<McTokenModel> result = new List<McTokenModel>();
            // Every connection in the "All" entry is asked in turn, one request at a time.
            var mcConnections = await GetAllAsync();

            foreach (McConnectionModel mcConnectionModel in mcConnections)
            {
                McTokenModel tokenModel = await GetMcTokenAsync(mcConnectionModel.Id, accountCredential);

                // A non-zero ErrorCode marks a failed connection. It is logged and the entry is
                // still added, so the result has one entry per connection.
                if (tokenModel.ErrorCode != 0)
                {
                    // flow control: missing / invalid certificates, authentication failures etc.
                    log.ErrorFormat(
                        "Failed to obtain token for McConnection {0} with error: {1}.",
                        mcConnectionModel?.ConnectionName ?? "[null]",
                        tokenModel?.ErrorReason ?? "[null]");
                }

                result.Add(tokenModel);
            }

            log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Hands connectionId to the data provider unchanged, null included.
        /// </summary>
        public Task<LicenseDetails> GetLicenseAsync(int? connectionId = null) => DataProvider.GetLicenseAsync(connectionId);

        /// <summary>
        /// Provides the token from particular McConnection.
        /// </summary>
        /// <param name="id">Id of McConnection.</param>
        /// <param name="accountCredential">Account credentials.</param>
        /// <returns>Token from McConnection. </returns>
        public async Task<McTokenModel> GetMcTokenAsync(int id, AccountCredentialModel accountCredential)
        {
            log.TraceBegin();

            if (accountCredential == null)
            {
                throw new ArgumentNullException(nameof(accountCredential));
            }

            // Starts empty. The credential check and an empty token response set only ErrorReason
            // on it, leaving Id and ErrorCode unset.
            McTokenModel result = new() { };

            // A missing user name or password returns before any lookup or network call.
            if (accountCredential.UserName.IsNullOrEmpty() || accountCredential.Password.IsNullOrEmpty())
            {
                result.ErrorReason = Resources.Error_NullPassword;

                log.TraceEnd();

                return result;
            }

            McConnectionModel mcConnectionModel = await GetByIdAsync(id);
            // An injected McPublicServiceClient takes precedence over a client built for this
            // connection.
            IMcPublicService mcService = McPublicServiceClient ?? GetMcServiceClient(mcConnectionModel);
            JwtAudience audience = new JwtAudience()
            {
                ClientId = mcConnectionModel.ClientId,
                Base64Secret = mcConnectionModel.StoreClientSecret,
                GrantType = mcConnectionModel.GrantType,
            };

            try
            {
                // A password grant built from the stored client id and secret plus the caller's
                // user name and password.
                MobiControlPasswordTokenRequest tokenRequest = new MobiControlPasswordTokenRequest(audience.ClientId, audience.Base64Secret, accountCredential.UserName, accountCredential.Password);
                JsonWebTokenResponse jwtResponse = await mcService.RequestToken(tokenRequest);

                // Success requires a response with a non-empty Token.
                if (jwtResponse != null && !string.IsNullOrEmpty(jwtResponse.Token))
                {
                    result = new McTokenModel() { Id = mcConnectionModel.Id, ConnectionName = mcConnectionModel.ConnectionName, Token = jwtResponse };
                }
                else
                {
                    result.ErrorReason = Resources.MCServiceTokenRequest_NullResponse;
                }
            }
            catch (SecurityException exception)
            {
                // Each failure becomes a result rather than being rethrown. SecurityException maps
                // to the not-authorized text and PublicSecurityException to the not-registered
                // text, both carrying the exception's HResult.
                result = new McTokenModel() { Id = mcConnectionModel.Id, ConnectionName = mcConnectionModel.ConnectionName, Token = null, ErrorCode = exception.HResult, ErrorReason = Resources.Authorization_NotAuthorized };
            }
            catch (PublicSecurityException exception)
            {
                result = new McTokenModel() { Id = mcConnectionModel.Id, ConnectionName = mcConnectionModel.ConnectionName, Token = null, ErrorCode = exception.HResult, ErrorReason = Resources.Error_MCNotRegistered };
            }
            catch (RestRequestException exception)
            {
                // For REST failures, the response body is parsed as a JSON object and each
                // top-level property value is added as its own line. For example, a body with
                // error and error_description properties gives two lines. An empty body or the
                // literal "null" adds nothing, and an unparsable body is only logged.
                StringBuilder message = new StringBuilder();
                if (!string.IsNullOrEmpty(exception.ResponseContent))
                {
                    if (!exception.ResponseContent.Equals("null", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            JObject jsonObject = JObject.Parse(exception.ResponseContent);
                            foreach (var element in jsonObject)
                            {
                                message.AppendLine(element.Value.ToString());
                            }
                        }
                        catch (Exception parseException)
                        {
                            log.Error($"Failed to parse response as JSON", parseException);
                        }
                    }
                }

                // The reason is the combined exception messages, a space, then the lines gathered
                // from the body.
                result = new McTokenModel() { Id = mcConnectionModel.Id, ConnectionName = mcConnectionModel.ConnectionName, Token = null, ErrorCode = exception.HResult, ErrorReason = $"{exception.CombineMessages()} {message}" };
                log.DebugFormat("reseived msg: {0}", message);
            }
            catch (Exception exception)
            {
                // Any other exception keeps its HResult, with its combined messages as the reason.
                result = new McTokenModel() { Id = mcConnectionModel.Id, ConnectionName = mcConnectionModel.ConnectionName, Token = null, ErrorCode = exception.HResult, ErrorReason = exception.CombineMessages() };
            }

            log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Refreshes MC tokens of all McConnections.
        /// </summary>
        /// <param name="mcTokens">List of MC Connections and relevant tokens.</param>
        /// <returns>List of MC Connections and relevant refreshed tokens.</returns>
        public async Task<IEnumerable<McTokenModel>> RefreshMcTokensAsync(IEnumerable<McTokenModel> mcTokens)
        {
            log.TraceBegin();

            if (mcTokens == null)
            {
                throw new ArgumentNullException(nameof(mcTokens));
            }

            List<McTokenModel> mcTokensList = mcTokens.ToList();
            // An empty input is replaced by one entry for the default connection, carrying the
            // session's default tokens for the current identity.
            if (!mcTokensList.Any())
            {
                McConnectionModel defaultMc = await GetDefaultMcConnectionAsync();
                mcTokensList.Add(
                    new McTokenModel()
                    {
                        Id = defaultMc.Id,
                        ConnectionName = defaultMc.ConnectionName,
                        Token = await SessionService?.GetDefaultMobiControlTokens(CurrentIdentity),
                    });
            }

            List<McTokenModel> result = new List<McTokenModel>();

            foreach (McTokenModel mcToken in mcTokensList)
            {
                // Tokens are refreshed one at a time. RefreshMcTokenAsync throws when an entry has
                // no refresh token, which ends the whole loop.
                McTokenModel refreshed = await RefreshMcTokenAsync(mcToken);

                if (refreshed != null)
                {
                    // The identity receives the refreshed token, or keeps the passed-in one when
                    // the refresh returned none.
                    CurrentIdentity.SetMobicontrolToken(refreshed.Token ?? mcToken.Token);
                }

                // Failed refreshes are included too, with a null Token and the error fields set.
                result.Add(refreshed);
            }

            log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Refreshes MC token.
        /// </summary>
        /// <param name="mcToken">MC Connection and relevant token.</param>
        /// <returns>MC Connection with refreshed token.</returns>
        public async Task<McTokenModel> RefreshMcTokenAsync(McTokenModel mcToken)
        {
            log.TraceBegin();

            if (mcToken == null)
            {
                throw new ArgumentNullException(nameof(mcToken));
            }

            // The result starts as a copy holding the old token, so a null response leaves the old
            // token in place.
            McTokenModel result = new McTokenModel() { Id = mcToken.Id, ConnectionName = mcToken.ConnectionName, Token = mcToken.Token };

            // A missing refresh token is treated as a caller error and throws, unlike the remote
            // failures below, which are reported in the result.
            if (string.IsNullOrEmpty(mcToken.Token.RefreshToken))
            {
                log.WarnFormat("MC token `{0}` doesn`t have the refresh token.", mcToken.ConnectionName);
                throw new ArgumentNullException(nameof(mcToken), "mcToken.Token.RefreshToken is null or empty");
            }

            McConnectionModel mcConnectionModel = await GetByIdAsync(mcToken.Id);
            IMcPublicService mcService = McPublicServiceClient ?? GetMcServiceClient(mcConnectionModel);
            JwtAudience audience = new JwtAudience()
            {
                ClientId = mcConnectionModel.ClientId,
                Base64Secret = mcConnectionModel.StoreClientSecret,
                GrantType = mcConnectionModel.GrantType,
            };

            try
            {
                // A refresh grant built from the stored client id and secret and the old refresh
                // token.
                MobiControlTokenRefreshRequest tokenRequest = new MobiControlTokenRefreshRequest(mcConnectionModel.ClientId, mcConnectionModel.StoreClientSecret, mcToken.Token.RefreshToken);
                JsonWebTokenResponse jwtResponse = await mcService.RequestToken(tokenRequest);

                if (jwtResponse != null)
                {
                    result.Token = jwtResponse;
                }
            }
            catch (SecurityException exception)
            {
                // Failures clear the token and set ErrorCode from the exception's HResult, using
                // the same reason texts as GetMcTokenAsync.
                result.Token = null;
                result.ErrorCode = exception.HResult;
                result.ErrorReason = Resources.Authorization_NotAuthorized;
            }
            catch (PublicSecurityException exception)
            {
                result.Token = null;
                result.ErrorCode = exception.HResult;
                result.ErrorReason = Resources.Error_MCNotRegistered;
            }
            catch (Exception exception)
            {
                result.Token = null;
                result.ErrorCode = exception.HResult;
                result.ErrorReason = exception.CombineMessages();
            }

            log.TraceEnd();

            return result;
        }

        public async Task<McConnectionClientModel> GetMcIntegrationInfoAsync(DatabaseConnectionModel dbConnectionModel,
            ValraNixUri saAccessUri)
        {
            log.TraceBegin();

            if (dbConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(dbConnectionModel));
            }

            // With SQL server authentication, both user name and password are required. Other
            // modes may leave them empty because the connection string then keeps integrated
            // security.
            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication &&
                string.IsNullOrEmpty(dbConnectionModel.UserName))
            {
                throw new ArgumentException(nameof(dbConnectionModel.UserName));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication &&
                string.IsNullOrEmpty(dbConnectionModel.Password))
            {
                throw new ArgumentException(nameof(dbConnectionModel.Password));
            }

            // Create clientId to authenticate with MC POST /api/public/integration API.
            string clientId = Guid.NewGuid().ToString("N");

            // Create clientSecret to authenticate with MC POST /api/public/integration API.
            byte[] buffer = new byte[32];
            // The client id above is a GUID in "N" format, 32 hex digits without hyphens. The 32
            // random bytes read here become a 44-character Base64 secret.
            using (var csp = RandomNumberGenerator.Create())
            {
                csp.GetBytes(buffer);
            }
            string clientSecret = Convert.ToBase64String(buffer);

            // Generate clientSecretHash to authenticate with MC POST /api/public/integration API.
            var clientSecretHashBytes = SHA256.Create().ComputeHash(
                Encoding.UTF8.GetBytes(clientSecret),
                0,
                Encoding.UTF8.GetByteCount(clientSecret));
            // The SHA-256 digest is 32 bytes, each written as two lowercase hex digits, so the
            // hash text is 64 characters. Only this hash goes to the integration provider; the
            // plain secret stays in the returned model.
            StringBuilder sBuilder = new StringBuilder(2 * clientSecretHashBytes.Length);

            foreach (byte t in clientSecretHashBytes)
            {
                sBuilder?.AppendFormat(CultureInfo.InvariantCulture, "{0:x2}", t);
            }

            string dbConnectionString = ToSqlConnectionString(dbConnectionModel);

            // Fetch integration and certificate data.
            var mcIntegrationData = await McIntegrationProvider.GetMcIntegrationInfoAsync(dbConnectionString, clientId, sBuilder.ToString(), saAccessUri?.Uri);

            // Parse the version number, fallback to null
            if (!Version.TryParse(mcIntegrationData?.McVersion, out var currentMcVersion))
            {
                // A missing or unparsable version is only logged and leaves McVersion null. When
                // no data came back at all, this logs before the throw below.
                log.Error($"Failed to parse MC version when fetching integration data: {mcIntegrationData?.McVersion}");
            }

            McConnectionClientModel mcConnectionModel;

            if (mcIntegrationData != null)
            {
                // UpdateClientSecret, UpdateRCCertificateData and UpdateRCKeyData are all set to
                // true alongside the new values. The database details come from the caller, not
                // from the integration data.
                mcConnectionModel = new McConnectionClientModel
                {
                    McApiClientId = mcIntegrationData.McApiClientId,
                    AccessUrl = dbConnectionModel.AccessUrl,
                    ClientId = clientId,
                    UpdateClientSecret = true,
                    ClientSecret = clientSecret,
                    EnableTorreRel = dbConnectionModel.EnableTorreRel,
                    DbServer = dbConnectionModel.ServerName,
                    DbName = dbConnectionModel.DatabaseName,
                    DbUser = dbConnectionModel.UserName,
                    DbPassword = dbConnectionModel.Password,
                    UpdateRCCertificateData = true,
                    RCCertificateData = mcIntegrationData.RCCertificateData,
                    UpdateRCKeyData = true,
                    RCKeyData = mcIntegrationData.RCKeyData,
                    McVersion = currentMcVersion,
                };
            }
            else
            {
                log.Error("Certificate Data was not returned.");
                // Getting no integration data is an error, reported as a plain Exception.
                throw new Exception("Certificate Data was not returned.");
            }

            log.TraceEnd();
            return mcConnectionModel;
        }

        /// <summary>
        /// Updates MC instance with clientInfo and MobiControl association url.
        /// </summary>
        /// <param name="dbConnectionModel">Mobicontrol database connection details.</param>
        /// <param name="mcConnectionId">Id of the MC Connection.</param>
        /// <param name="saAccessUri">Mobicontrol uri.</param>
        /// <param name="mcChatConfiguration">Mobicontrol chat configuration.</param>
        public async Task UpdateMcAssociationInfoAsync(
            DatabaseConnectionModel dbConnectionModel,
            int mcConnectionId,
            ValraNixUri saAccessUri,
            McChatConfiguration mcChatConfiguration)
        {
            log.TraceBegin();

            if (dbConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(dbConnectionModel));
            }

            // Unlike GetMcIntegrationInfoAsync, a null saAccessUri throws here, since its Uri is
            // passed on directly.
            if (saAccessUri == null)
            {
                throw new ArgumentNullException(nameof(saAccessUri));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication &&
                string.IsNullOrEmpty(dbConnectionModel.UserName))
            {
                throw new ArgumentException(nameof(dbConnectionModel.UserName));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication &&
                string.IsNullOrEmpty(dbConnectionModel.Password))
            {
                throw new ArgumentException(nameof(dbConnectionModel.Password));
            }

            // A route fragment that ends in an empty deviceId so a device id can be appended. For
            // connection 4 it ends with "mcId=mc-4&deviceId=".
            var physicalrasServer = $"/#/home/dashboard/remoteControl?mcId=mc-{mcConnectionId}&deviceId=";

            string dbConnectionString = ToSqlConnectionString(dbConnectionModel);

            // The version reported is the file version of the assembly that contains this code.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            // Serialized with System.Text.Json; a null configuration becomes the text "null".
            var jsonMcChatConfiguration = JsonSerializer.Serialize(mcChatConfiguration);

            // Passes the connection string, route fragment, access URI, assembly version and chat
            // JSON in a single call.
            await McIntegrationProvider.UpdateMcAssociationInfoAsync(dbConnectionString, physicalrasServer, saAccessUri.Uri, version, jsonMcChatConfiguration);

            log.TraceEnd();
        }

        /// <summary>
        /// Removes association data from MC DB.
        /// </summary>
        /// <param name="dbConnectionModel">Database connection details.</param>
        /// <param name="mcApiClientId">McApiClient Id for cleanup.</param>
        public async Task DeleteMcIntegrationInfoAsync(
            DatabaseConnectionModel dbConnectionModel,
            int mcApiClientId)
        {
            log.TraceBegin();

            if (dbConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(dbConnectionModel));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication &&
                string.IsNullOrEmpty(dbConnectionModel.UserName))
            {
                throw new ArgumentException(nameof(dbConnectionModel.UserName));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication &&
                string.IsNullOrEmpty(dbConnectionModel.Password))
            {
                throw new ArgumentException(nameof(dbConnectionModel.Password));
            }

            string dbConnectionString = ToSqlConnectionString(dbConnectionModel);
            await McIntegrationProvider.DeleteMcIntegrationInfoAsync(dbConnectionString, mcApiClientId);

            log.TraceEnd();
        }

        public IMcPublicService GetMcServiceClient(McConnectionModel mcConnectionModel)
        {
            if (mcConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(mcConnectionModel));
            }

            // REST settings come from the model and the current host URI. The factory is asked for
            // a client with the license check enabled.
            var restApiConfig = mcConnectionModel.ToRestApiConfig(CurrentHostUri);
            return McServiceFactory.CreateMcPublicService(restApiConfig, mcConnectionModel.Id, skipLicenseCheck: false);
        }

        public Task<(string McClientGuid, string McApiClientId)> GetMcInstallationDetails(DatabaseConnectionModel dbConnectionModel)
        {
            if (dbConnectionModel == null)
            {
                // A null model raises ArgumentException here, not the ArgumentNullException used
                // elsewhere.
                throw new ArgumentException(nameof(dbConnectionModel));
            }

            string dbConnectionString = ToSqlConnectionString(dbConnectionModel);

            return McIntegrationProvider.GetMcInstallationDetailsAsync(dbConnectionString);
        }

        public async Task<(string McClientGuid, string McApiClientId)> GetMcInstallationDetails(int id)
        {
            var connection = await DataProvider.GetAsync(id);
            if (connection == null)
            {
                // An unknown id gives a pair of nulls instead of an exception.
                return (null, null);
            }

            // Uses the credentials stored on the row rather than details supplied by a caller.
            string dbConnectionString = ToSqlConnectionString(connection);

            return await McIntegrationProvider.GetMcInstallationDetailsAsync(dbConnectionString);
        }

        public async Task<(string CertData, string KeyData)> GetRemoteControlCertificate(DatabaseConnectionModel dbConnectionModel)
        {
            log.TraceBegin();

            if (dbConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(dbConnectionModel));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication &&
                string.IsNullOrEmpty(dbConnectionModel.UserName))
            {
                throw new ArgumentException(nameof(dbConnectionModel.UserName));
            }

            if (dbConnectionModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication &&
                string.IsNullOrEmpty(dbConnectionModel.Password))
            {
                throw new ArgumentException(nameof(dbConnectionModel.Password));
            }

            string dbConnectionString = ToSqlConnectionString(dbConnectionModel);
            // Reads the certificate and key through a static provider using the connection string
            // built above.
            MobiControlCertificateData result = await MobiControlCertificateDataProvider.GetRcCertificateAsync(dbConnectionString);

            log.TraceEnd();

            return (result.CertData, result.KeyData);
        }

        private static string ToSqlConnectionString(DatabaseConnectionModel dbModel)
        {
            // Starts from integrated security with encryption. Null server or database names
            // become empty strings.
            var builder = new SqlConnectionStringBuilder($"{IntegratedSecurity};{Encryption}")
            {
                DataSource = dbModel.ServerName ?? string.Empty,
                InitialCatalog = dbModel.DatabaseName ?? string.Empty,
            };

            // Only server authentication switches to SQL login. Any other mode keeps integrated
            // security and ignores UserName and Password.
            if (dbModel.AuthenticationMode == ServerAuthenticationMode.ServerAuthentication)
            {
                builder.IntegratedSecurity = false;
                builder.UserID = dbModel.UserName ?? string.Empty;
                builder.Password = dbModel.Password ?? string.Empty;
            }

            return builder.ConnectionString;
        }

        private static string ToSqlConnectionString(McConnectionsData data)
        {
            var builder = new SqlConnectionStringBuilder($"{IntegratedSecurity};{Encryption}")
            {
                DataSource = data.DbServer ?? string.Empty,
                InitialCatalog = data.DbName ?? string.Empty,
            };

            // Stored rows carry no authentication mode, so a non-empty DbUser selects SQL login.
            // DbPwd is used as stored.
            if (!string.IsNullOrEmpty(data.DbUser))
            {
                builder.IntegratedSecurity = false;
                builder.UserID = data.DbUser;
                builder.Password = data.DbPwd ?? string.Empty;
            }

            return builder.ConnectionString;
        }

        private static bool ParseUri(string uri, out string host)
        {
            try
            {
                // UriBuilder adds the http scheme to text without one, so a bare host name parses.
                // Anything it rejects gives false and a null host.
                host = new UriBuilder(uri).Uri.Host;
                return true;
            }
            catch
            {
                host = null;
                return false;
            }
        }

        private static void ValidateUrl(string url)
        {
            try
            {
                // Only the format is checked. The error message joins the resource text and the
                // URL as "text: 'url'".
                _ = new UriBuilder(url);
            }
            catch
            {
                throw new InvalidInputException(
                       string.Format(CultureInfo.InvariantCulture, "{0}: '{1}'", Security.Properties.Resources.Error_InvalidUrl, url));
            }
        }

        private static bool AreUrlsTheSame(string url1, string url2)
        {
            // Empty URLs never match, so two connections without local URLs do not conflict.
            if (string.IsNullOrEmpty(url1) || string.IsNullOrEmpty(url2))
            {
                return false;
            }

            // UriBuilder.Uri strips the trailing '/' if path is configured '/'
            // therefore add trailing '/' if path is '/' or not defined
            if (!url1.EndsWith("/"))
            {
                url1 += "/";
            }

            if (!url2.EndsWith("/"))
            {
                url2 += "/";
            }

            try
            {
                // Host and path compare case-insensitively, while scheme and port must be equal.
                // With the slash added, a host with no path equals the same host followed by "/".
                // Default ports make an omitted https port equal to an explicit 443.
                UriBuilder url1Builder = new UriBuilder(url1);
                UriBuilder url2Builder = new UriBuilder(url2);

                return string.Equals(url1Builder.Host, url2Builder.Host, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(url1Builder.Path, url2Builder.Path, StringComparison.InvariantCultureIgnoreCase)
                    && url1Builder.Scheme == url2Builder.Scheme
                    && url1Builder.Port == url2Builder.Port;
            }
            catch (UriFormatException)
            {
                // Text that UriBuilder rejects counts as different instead of throwing.
                // ValidateConnection has already passed the new URL through ValidateUrl before
                // comparing.
                return false;
            }
        }
    }
}
