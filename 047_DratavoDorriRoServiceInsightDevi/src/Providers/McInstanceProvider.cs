/*
 * Caches connection records keyed by connection Id and reaches a MobiControl server through them.
 * PopulateItems fills the cache from the connections service. UploadPackage resolves a connection
 * for an instance, attaches a per-instance token, sends a package and translates certain REST
 * failures into API exceptions. GetPrimaryRootCertificates reads certificates straight from the
 * database. Every service client comes from CreateServiceConnection, which signs it with a
 * help-desk token built from the caller's claims or, when none are given, from a synthetic service
 * identity.
 */
#region using

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Newtonsoft.Json;
using System;
using Dratavo.DorriRo.Framework.Caching;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Account;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Providers
{
    /// <summary>
    ///     Provides connection information from account service
    /// </summary>
    public class McInstanceProvider : BaseCacheProvider<int, McConnectionModel>, IMcConnectionsCacheProvider, IMcInstanceProvider
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="McInstanceProvider" />
        /// </summary>
        /// <param name="serviceClientFactory">Service client factory</param>
        /// <param name="mcClientProvider">McClient provider</param>
        /// <param name="readOnlyHostProvider">Read only host provider</param>
        /// <param name="identity">Identity</param>
        /// <param name="tokenGenerator">Token generator</param>
        /// <param name="cacheConfiguration">The mc connections cache configuration</param>
        /// <param name="mobiControlConnectionString">value for database connection string (market to admin)</param>
        [ExcludeFromCodeCoverage]
        public McInstanceProvider(
            IServiceClientFactory serviceClientFactory,
            IMobiControlClientProvider mcClientProvider,
            IReadOnlyHostProvider readOnlyHostProvider,
            IIdentity identity,
            ITokenGenerator tokenGenerator,
            McConnectionsCacheConfiguration cacheConfiguration,
            string mobiControlConnectionString)
            : base(serviceClientFactory, tokenGenerator, cacheConfiguration.ConnectionRefreshTimeSpan)
        {
            // The refresh interval from the cache configuration goes to the base class; the
            // remaining dependencies are kept as given for later calls.
            McClientProvider = mcClientProvider;
            ReadOnlyHostProvider = readOnlyHostProvider;
            Identity = identity;
            MobiControlConnectionString = mobiControlConnectionString;
        }

        private IMobiControlClientProvider McClientProvider { get; }

        private IReadOnlyHostProvider ReadOnlyHostProvider { get; }

        private IIdentity Identity { get; }

        private string MobiControlConnectionString { get; }

        public async Task UploadPackage(string deviceFamily, string fileName, byte[] pcgData, Dictionary<string, string> externalMCTokens, int instanceId)
        {
            // The as-cast gives null when the injected identity is not a ClaimsIdentity;
            // CreateServiceConnection then signs with its synthetic service identity instead.
            ClaimsIdentity claimsIdentity = (Identity as ClaimsIdentity);
            if (externalMCTokens == null)
            {
                // With no caller tokens, a session is fetched under the service identity and
                // wrapped in a one-entry map keyed by the instance id text, so instance 7 becomes
                // {"7": AuthToken}.
                var accountService = CreateServiceConnection<IAccountService>(null);
                var session = accountService.GetMCServiceSession(instanceId).GetAwaiter().GetResult();
                externalMCTokens = new Dictionary<string, string>() { { instanceId.ToString(), session.AuthToken } };
            }

            var mcConnectionsService = CreateServiceConnection<IMcConnectionsService>(claimsIdentity);
            // Blocks until the connection record arrives; the client below is looked up by that
            // record's own Id rather than by instanceId.
            McConnectionModel mcConnection = mcConnectionsService.GetMcConnection(instanceId).Result;

            var client = await McClientProvider.GetMcPublicServiceClient(mcConnection.Id, false);

            if (client != null)
            {
                // Keys match without regard to case; when no key equals the instance id text,
                // FirstOrDefault returns a default pair and the token applied is null.
                string externalMCAuthToken = externalMCTokens?.FirstOrDefault(t => t.Key.Equals(instanceId.ToString(), StringComparison.OrdinalIgnoreCase)).Value;
                client.Connection.ApplyToken(externalMCAuthToken);
            }
            else
            {
                throw new InvalidOperationException(@"No MobiControl client is available for the connection.");
            }

            try
            {
                // The client already carries the token applied above when the package is uploaded.
                await client.UploadPackage(deviceFamily, fileName, pcgData);
            }
            catch (Exception ex)
            {
                // Only the inner exception is examined. A RestRequestException there with status
                // 422 becomes InvalidInputException, and any other status becomes an
                // HttpResponseException carrying the same status and message. Everything else,
                // including a RestRequestException thrown directly, is rethrown unchanged with its
                // stack trace.
                var innerException = ex.InnerException;
                if (innerException is RestRequestException)
                {
                    var xex = innerException as RestRequestException;
                    if (xex.StatusCode == HttpStatusCode.UnprocessableEntity)
                    {
                        throw new InvalidInputException(xex.Message, innerException);
                    }
                    else
                    {
                        throw new HttpResponseException(
                            new HttpResponseMessage(xex.StatusCode)
                            {
                                Content = new StringContent(xex.Message)
                            });
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Retrieves Mobicontrol server primary root certificates
        /// </summary>
        /// <returns>IEnumerable<McSystemCertificateModel></returns>
        public async Task<IEnumerable<McSystemCertificateModel>> GetPrimaryRootCertificates()
        {
            var certificateModels = new List<McSystemCertificateModel>();
            // Uses the direct database connection string rather than the service clients, so no
            // token is involved.
            using (var con = new SqlConnection(MobiControlConnectionString))
            {
                await con.OpenAsync();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.GEN_SystemCert_GetAll";

                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        // Column ordinals are resolved once before the loop, so each row is read
                        // by position.
                        var certTypeOrdinal = reader.GetOrdinal("CertType");
                        var certDataOrdinal = reader.GetOrdinal("CertData");
                        var thumbPrintOrdinal = reader.GetOrdinal("ThumbPrint");
                        var notBeforeDateOrdinal = reader.GetOrdinal("NotBeforeDate");
                        var notAfterDateOrdinal = reader.GetOrdinal("NotAfterDate");

                        while (await reader.ReadAsync())
                        {
                            // Rows with other type codes are skipped without reading their
                            // remaining columns, so an empty or unmatched result returns an empty
                            // list.
                            var certType = await reader.GetFieldValueAsync<short>(certTypeOrdinal);

                            //Remove certs of ServerCertificate (Type = 0) and Fragment certificate types (Type = 100) because business logic does not seem to require them.
                            //Therefore return only primary root certificate and alertCertificate types.
                            if (certType == 1 || certType == 101)
                            {
                                certificateModels.Add(
                                    new McSystemCertificateModel
                                    {
                                        CertData = await reader.GetFieldValueAsync<string>(certDataOrdinal),
                                        ThumbPrint = await reader.GetFieldValueAsync<string>(thumbPrintOrdinal),
                                        NotBeforeDate = await reader.GetFieldValueAsync<DateTime>(notBeforeDateOrdinal),
                                        NotAfterDate = await reader.GetFieldValueAsync<DateTime>(notAfterDateOrdinal)
                                    });
                            }
                        }

                        return certificateModels;
                    }
                }
            }
        }

        /// <summary>
        /// Any IBasicConnection client type is built by the inherited factory and receives a
        /// freshly generated help-desk token on its connection before being returned.
        /// </summary>
        private T CreateServiceConnection<T>(ClaimsIdentity claimsIdentity)
            where T : class, IBasicConnection
        {
            if (claimsIdentity == null)
            {
                // A null identity is replaced by one named after this class carrying a
                // Service=Account claim, which PopulateItems and the token-less branch of
                // UploadPackage rely on.
                claimsIdentity = new ClaimsIdentity(new GenericIdentity(nameof(McInstanceProvider)));
                claimsIdentity.AddClaim(new Claim("Service", @"Account"));
            }

            var token = TokenGenerator.GenerateHelpDeskToken(claimsIdentity);
            var service = ServiceClientFactory.CreateServiceClient<T>();
            service.Connection.ApplyToken(token);

            return service;
        }

        protected override void PopulateItems()
        {
            var svc = CreateServiceConnection<IMcConnectionsService>(null);
            try
            {
                var connections = svc.GetMcConnections().GetAwaiter().GetResult();
                foreach (var conn in connections)
                {
                    // Entries are stored by Id, so a duplicate Id in the response overwrites the
                    // earlier one.
                    CachedItems[conn.Id] = conn;
                }
            }
            catch (RestRequestException ex)
            {
                // Failures are logged and not rethrown, so the cache may stay empty or keep only
                // entries it held before; a 401 gets its own message.
                if (ex.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Log.Error(@"Failed to obtain MC Connections. No permissions to access mc connection", ex);
                }
                else
                {
                    Log.Error(@"Failed to obtain MC Connections.", ex);
                }
            }
            catch (Exception ex)
            {
                Log.Error(@"Failed to obtain MC Connections.", ex);
            }
            finally
            {
                // The flag is set in finally, so a failed load still counts as a completed
                // population attempt, and the debug line reports whatever count and keys the cache
                // holds.
                PopulateMethodCalled = true;
                Log.DebugFormat(@"Loaded {0} McConnections: {1}", CachedItems.Count, string.Join(@",", CachedItems.Keys));
            }
        }
    }
}
