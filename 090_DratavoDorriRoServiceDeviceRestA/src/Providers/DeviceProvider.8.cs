/*
 * Builds a map from MobiControl connection id strings to access tokens for the current identity.
 * Identities with a Service claim of Account or Device get service tokens looked up per connection
 * through the connection data access. Other identities get the token helper's per-connection
 * tokens, filtered to the requested ids. When ids are given, the default connection's token is
 * also added unless excludeDefault is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Client.RestApi;
using Dratavo.DorriRo.Framework.MobiControl.Interface.Client;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Interface;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Device.Database.Interface.DataAccess;
using Dratavo.DorriRo.Service.Device.RestApi.Model;
using TransactionExecutionContext = Dratavo.DorriRo.Framework.Model.TransactionExecutionContext;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    public partial class DeviceProvider : IDeviceProvider
    {
        /// <inheritdoc />
        public async Task<Dictionary<string, string>> GetMobiControlAccessTokens(
            IEnumerable<string> connectionIds,
            string assumeRoleTokenId,
            bool excludeDefault = false)
        {
            Dictionary<string, string> tokens = new Dictionary<string, string>();

            // Read before any branch, but only the non-service path with explicit ids that keeps
            // the default uses it.
            int defaultMcConnectionId = this.mcConnectionDataAccess.GetDefaultConnectionId();

            // Service callers receive service tokens for the requested connections, or for all connections if none are given.
            if (this.Identity.HasClaim("Service", "Account") || this.Identity.HasClaim("Service", "Device"))
            {
                if (connectionIds is not null)
                {
                    foreach (string connectionId in connectionIds)
                    {
                        // Throws a FormatException on a non-numeric id. The key written below is
                        // the caller's original string, so "07" is stored as "07" even though
                        // connection 7 is fetched.
                        McConnectionModel mcConnection = this.GetMcConnectionModel(int.Parse(connectionId, CultureInfo.InvariantCulture));
                        JsonWebTokenResponse token = await this.mcConnectionDataAccess.GetMcServiceToken(mcConnection.Id);
                        tokens[connectionId] = token.Token;
                    }
                }
                else
                {
                    var mcConnectionModels = await this.mcConnectionDataAccess.GetAllMConnections();
                    foreach (var mcConnectionModel in mcConnectionModels)
                    {
                        // Keys here are invariant-culture id strings, so every known connection
                        // appears once.
                        tokens[mcConnectionModel.Id.ToString(CultureInfo.InvariantCulture)] = (await this.mcConnectionDataAccess.GetMcServiceToken(mcConnectionModel.Id))
                            .Token;
                    }
                }

                return tokens;
            }

            if (connectionIds is not null)
            {
                // A null result from the helper becomes an empty map. Keys are converted with
                // invariant culture, so a requested "7" matches but "07" does not.
                var connectionIdsDictionary = (await this.tokenHelper.GetAllMobiControlAccessTokens(this.Identity, assumeRoleTokenId))
                    ?.ToDictionary(entry => entry.Key.ToString(CultureInfo.InvariantCulture), entry => entry.Value) ?? new Dictionary<string, string>();

                foreach (string connectionId in connectionIds)
                {
                    // Requested ids with no token are left out of the result rather than failing.
                    if (connectionIdsDictionary.TryGetValue(connectionId, out var value))
                    {
                        tokens[connectionId] = value;
                    }
                }
            }
            else
            {
                var connectionIdsDictionary = (await this.tokenHelper.GetAllMobiControlAccessTokens(this.Identity, assumeRoleTokenId))
                    ?.ToDictionary(entry => entry.Key.ToString(CultureInfo.InvariantCulture), entry => entry.Value) ?? new Dictionary<string, string>();
                // Returning here skips the default-token step, so excludeDefault has no effect
                // when no ids are passed.
                return connectionIdsDictionary;
            }

            // Skips the Default MobiControl if specified
            if (excludeDefault)
            {
                return tokens;
            }

            // Returns the Default MobiControl
            var defaultMobiControlAccessToken = await this.tokenHelper.GetDefaultMobiControlAccessToken(this.Identity, assumeRoleTokenId);
            // Overwrites any token already stored under the default connection's id.
            tokens[defaultMcConnectionId.ToString(CultureInfo.InvariantCulture)] = defaultMobiControlAccessToken;

            return tokens;
        }
    }
}
