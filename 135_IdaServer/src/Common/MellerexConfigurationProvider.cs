/*
 * Loads the Mellerex connection settings from the system database and keeps them on the instance
 * after the first successful load. GetConfig asks the im_GetGlobalConfigs procedure for seven
 * named settings through the im_sqlConnectionString from IConfigurationService. It decrypts the
 * client secret with the AnalyticsService encryption key and converts the port to an integer. Each
 * of the seven names must come back with a value, because each is read by indexer and a missing
 * one throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using Ida.Server.Common.Models;

using Microsoft.Data.SqlClient;

using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Ida.Server.Common;

internal sealed class MellerexConfigurationProvider : IMellerexConfigurationProvider
{
    private MellerexConfigModel _mellerexConfig;

    #region ConfigDictionaryKeys

    private const string HostKey = "Mellerex.Host";
    private const string PortKey = "Mellerex.Port";
    private const string ClientIdKey = "Mellerex.ClientId";
    private const string ClientSecretKey = "Mellerex.ClientSecret";
    private const string DeviceTokenGrantTypeKey = "Mellerex.DeviceTokenGrantType";
    private const string AssistClientProviderIdKey = "Mellerex.AssistClientProviderId";
    private const string ClientTokenGrantTypeKey = "Mellerex.ClientTokenGrantType";

    #endregion

    public MellerexConfigurationProvider(IConfigurationService configurationService,
        IEncryptionManager encryptionManager)

    {
        _configurationService = configurationService;
        _encryptionManager = encryptionManager;
    }

    private readonly IConfigurationService _configurationService;
    private readonly IEncryptionManager _encryptionManager;


    public async Task<MellerexConfigModel> GetConfig()
    {
        // Only a fully built model is cached; if loading, conversion or decryption throws, the
        // field stays null and the next call queries the database again.
        if (_mellerexConfig is not null)
        {
            return _mellerexConfig;
        }

        Dictionary<string, string> configDictionary = await GetConfigDictionaryFromDbAsync(_configurationService);

        // A secret that fails to decrypt raises an error, and nothing is cached.
        var clientSecret = DecryptClientSecret(configDictionary[ClientSecretKey]);
        _mellerexConfig = new MellerexConfigModel
        {
            Host = configDictionary[HostKey],
            Port = Convert.ToInt32(configDictionary[PortKey]),
            ClientId = configDictionary[ClientIdKey],
            ClientSecret = clientSecret,
            AssistClientProviderId = configDictionary[AssistClientProviderIdKey],
            ClientTokenGrantType = configDictionary[ClientTokenGrantTypeKey],
            DeviceTokenGrantType = configDictionary[DeviceTokenGrantTypeKey]
        };

        return _mellerexConfig;
    }

    private async Task<Dictionary<string, string>> GetConfigDictionaryFromDbAsync(
        IConfigurationService configurationService)
    {
        var result = new Dictionary<string, string>();
        string connectionString = configurationService.Get().GlobalConfiguration["im_sqlConnectionString"];
        using var sqlCmd = new SqlConnection(connectionString);
        sqlCmd.Open();
        using var command = new SqlCommand("im_GetGlobalConfigs", sqlCmd);
        command.CommandType = CommandType.StoredProcedure;
        // The names go as one comma-separated string holding the same seven names as the key
        // constants above.
        command.Parameters.AddWithValue(
            "@names",
            "Mellerex.ClientId,Mellerex.ClientSecret,Mellerex.DeviceTokenGrantType,Mellerex.AssistClientProviderId,Mellerex.Host,Mellerex.Port,Mellerex.ClientTokenGrantType");
        using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var name = (string)reader.GetValue("Name");
            var strValue = reader.GetValue("StrValue");
            // StrValue wins when it is non-null and not blank; otherwise IntValue is used, and a
            // row with neither is left out of the dictionary.
            if (strValue != DBNull.Value && !string.IsNullOrWhiteSpace(Convert.ToString(strValue)))
            {
                // Add throws ArgumentException if the procedure returns the same name twice.
                result.Add(name, Convert.ToString(strValue));
                continue;
            }

            var intValue = reader.GetValue("IntValue");
            if (intValue != DBNull.Value && !string.IsNullOrWhiteSpace(Convert.ToString(intValue)))
            {
                result.Add(name, Convert.ToString(intValue));
            }
        }

        sqlCmd.Close();
        return result;
    }

    private string DecryptClientSecret(string clientSecret)
    {
        if (_encryptionManager.GetEncryptionKey(EncryptionKeyName.AnalyticsService)
                .TryDecrypt(clientSecret, out string clientSecretDecrypted))
        {
            return clientSecretDecrypted;
        }

        throw new InvalidOperationException($"The stored value of {ClientSecretKey} could not be decrypted.");
    }
}
