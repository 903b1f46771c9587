/*
 * Maps typed settings onto name/value rows through an IAdoSettingsDataProvider. License details
 * and the device attachments config are stored as JSON, the encrypted key as prefixed Base64 text,
 * and the token secret as plain text. The single-value readers log and return null on any failure.
 * SetMcLicenseDetails rethrows, while the key and device-config writers log and swallow. The
 * dictionary methods let errors pass through and only convert between dictionaries and row lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;

namespace Dratavo.DorriRo.LiveSupport.Share.Settings
{
    public class SqlSettingsDataProvider : ISettingsDataProvider
    {
        private const string ApiTokenSecretKey = "ApiTokenSecret";

        /// <summary>
        /// Written in front of the Base64 text; ReadEncryptedKey rejects values lacking it and
        /// strips its length before decoding.
        /// </summary>
        private const string KeyWithProtectionType = "$9$";

        private const string LandanixSecretKey = "LandanixSecret";

        private readonly ILogger<SqlSettingsDataProvider> _logger;
        private readonly IAdoSettingsDataProvider _provider;

        public SqlSettingsDataProvider(IAdoSettingsDataProvider provider, ILogger<SqlSettingsDataProvider> logger)
        {
            _logger = logger;
            _provider = provider;
        }

        /// <summary>
        /// Runs in two stages, each with its own catch: the database read, then JSON parsing, so
        /// the log says which stage failed. Only the first row is used when several share the name.
        /// </summary>
        public async Task<McLicenseDetails> GetMcLicenseDetails()
        {
            string json;

            try
            {
                var values = await _provider.GetByNameAsync("McLicenseDetails", CancellationToken.None);
                var value = values.FirstOrDefault();
                if (value == null)
                {
                    _logger.LogError("Failed to get MC License Details: GetByNameAsync() returned null or empty set");
                    return null;
                }

                json = value.Value;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to get MC License Details: GetByNameAsync() thrown exception");
                return null;
            }

            try
            {
                var parsedJson = JsonHelper.Deserialize<McLicenseDetailsData>(json);
                
                var licenseDetails = new McLicenseDetails();
                licenseDetails.HdInstallationId = parsedJson.HdInstallationId;
                licenseDetails.LastUpdateTime = parsedJson.LastUpdateTime;
                licenseDetails.McRegistrationCode = parsedJson.McRegistrationCode;
                // Braces are trimmed first, so "{guid}" and a bare "guid" both parse. A null
                // McInstallationId throws here, and the catch below turns that into a logged null.
                licenseDetails.McInstallationId = Guid.Parse(parsedJson.McInstallationId.Trim('{', '}'));
                
                return licenseDetails;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to get MC License Details: failed to parse JSON structure '{Json}'", json);
                return null;
            }
        }

        public async Task SetMcLicenseDetails(McLicenseDetails licenseDetails)
        {
            _logger.LogInformation("Updating MC License Details");

            try
            {
                string mcLicenseDetailsJsonString = JsonHelper.Serialize(licenseDetails);
                SettingsData settingsData = new SettingsData()
                {
                    Name = "McLicenseDetails",
                    Value = mcLicenseDetailsJsonString
                };

                // With None no column is ignored, so the shown provider sends @ValueHasValue = 1
                // and the stored Value is replaced by the new JSON.
                var updatedCount = await _provider.UpdateAsync(settingsData, SettingsDataColumns.None, CancellationToken.None);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to save MC license details");
                // Rethrown after logging, so callers see save failures, unlike the read methods.
                throw;
            }

            _logger.LogInformation("Updated MC License Details");
        }

        public async Task WriteEncryptedKey(byte[] encryptedKey)
        {
            // A null key returns without writing or logging.
            if (encryptedKey == null)
            {
                return;
            }

            var value = Convert.ToBase64String(encryptedKey);

            try
            {
                SettingsData settingsData = new SettingsData()
                {
                    Name = ApiTokenSecretKey,
                    Value = KeyWithProtectionType + value
                };

                // Uses InsertAsync rather than UpdateAsync. Any failure is only logged, so the
                // caller's task completes the same as on success.
                var insertedCount = await _provider.InsertAsync(settingsData, CancellationToken.None);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to write encrypted key to DB: InsertAsync() thrown exception");
            }
        }

        public async Task<byte[]> ReadEncryptedKey()
        {
            string value;

            try
            {
                var values = await _provider.GetByNameAsync(ApiTokenSecretKey, CancellationToken.None);
                var firstValue = values.FirstOrDefault();
                if (firstValue == null)
                {
                    _logger.LogError("Failed to read encrypted key: GetByNameAsync() returned null or empty set");
                    return null;
                }

                value = firstValue.Value;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to read encrypted key: GetByNameAsync() thrown exception");
                return null;
            }

            try
            {
                // A value without the prefix is rejected before Base64 decoding is tried.
                if (!value.StartsWith(KeyWithProtectionType))
                {
                    _logger.LogError("Failed to read encrypted key: incorrect format");
                    return null;
                }

                // Example: a stored "$9$AQID" has its 3-character prefix removed, and "AQID"
                // decodes to the bytes 1, 2, 3. Invalid Base64 throws FormatException, which is
                // logged and returned as null.
                return Convert.FromBase64String(value.Substring(KeyWithProtectionType.Length));
            }

            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to read encrypted key: failed to parse the stored value");
                return null;
            }
        }

        /// <summary>
        /// Returns the stored value as plain text. A missing row and a thrown exception both give
        /// null.
        /// </summary>
        public async Task<string> GetLandanixTokenKey()
        {
            try
            {
                var settings = await _provider.GetByNameAsync(LandanixSecretKey, CancellationToken.None);
                var secret = settings.FirstOrDefault();
                if (secret == null)
                {
                    _logger.LogError("Failed to get landanix token key: GetByNameAsync() returned null or empty set");
                    return null;
                }

                return secret.Value;
            }
            catch (Exception exception)
            {
                _logger.LogError("Failed to get landanix token key: GetByNameAsync() thrown exception: {Exception}", exception);
                return null;
            }
        }

        public async Task<Dictionary<string, string>> SearchByName(string name, CancellationToken cancellationToken)
        {
            var settings = await _provider.SearchByNameAsync(name, cancellationToken);
            // ToDictionary throws ArgumentException if two returned rows share a Name, or if a
            // Name is null.
            return settings.ToDictionary(r => r.Name, r => r.Value);
        }

        public async Task<Dictionary<string, string>> GetByNamesAsync(string[] names, CancellationToken cancellationToken)
        {
            // A null names array reaches the provider, which throws ArgumentNullException; the
            // result maps each found name to its value, and names with no row are simply absent.
            var settings = await _provider.GetByNamesAsync(names, cancellationToken);
            return settings.ToDictionary(r => r.Name, r => r.Value);
        }

        public async Task UpsertBulkAsync(Dictionary<string, string> settings, CancellationToken cancellationToken)
        {
            // Each key/value pair becomes one row. The shown provider builds a table whose Value
            // column disallows nulls, so a null dictionary value fails when its row is added.
            var list = settings.Select(kvp => new SettingsData
            {
                Name = kvp.Key,
                Value = kvp.Value
            }).ToList();

            await _provider.UpsertBulkAsync(list, cancellationToken);
        }

        /// <summary>
        /// Serializes the config to JSON and stores it under a fixed setting name. Every exception
        /// is logged and swallowed, including cancellation of the token.
        /// </summary>
        public async Task UpdateDeviceAttachmentsConfig(DeviceAttachmentsConfig config, CancellationToken cancellationToken)
        {
            try
            {
                var configJson = JsonHelper.Serialize(config);

                await _provider.UpdateLandanixDeviceConfigAsync("Mellerex.Attachments", configJson, cancellationToken);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to update device attachments configuration: got exception");
            }
        }
    }
}
