/*
 * Maps application settings onto a name/value settings table reached through
 * IAdoSettingsDataProvider. License details are stored as JSON, an encryption key as a prefixed
 * Base64 string, and a token key as plain text under fixed names, while the dictionary methods
 * move whole sets of rows. The single-entry reads log failures and return null instead of
 * throwing, whereas SetMcLicenseDetails logs and rethrows. No state is held besides the injected
 * logger and provider.
 */
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Settings.DataAccess;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.Share.Settings
{
    public class SqlSettingsDataProvider : ISettingsDataProvider
    {
        private const string EncryptedKeySettingName = "ApiTokenSecret";
        /// <summary>
        /// Written before the Base64 text, and ReadEncryptedKey rejects any stored value that does
        /// not start with it.
        /// </summary>
        private const string EncryptedKeySettingPrefix = "$9$";
        private const string LandanixTokenKey = "LandanixSecret";
        private const string McLicenseDetailsSettingName = "McLicenseDetails";
        private readonly ILogger<SqlSettingsDataProvider> _logger;
        private readonly IAdoSettingsDataProvider _settingsDataProvider;

        public SqlSettingsDataProvider(IAdoSettingsDataProvider provider, ILogger<SqlSettingsDataProvider> logger)
        {
            _logger = logger;
            _settingsDataProvider = provider;
        }

        public async Task<McLicenseDetails?> GetMcLicenseDetails()
        {
            string json;
            try
            {
                // Only the first row returned for the name is used, and an empty result is logged
                // and yields null.
                var settings = (await _settingsDataProvider.GetByNameAsync(McLicenseDetailsSettingName, CancellationToken.None)).FirstOrDefault();
                if (settings == null)
                {
                    _logger.LogError($"Failed to get MC License Details: {nameof(_settingsDataProvider.GetByNameAsync)}() returned null or empty set");
                    return null;
                }
                json = settings.Value;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to get MC License Details: {nameof(_settingsDataProvider.GetByNameAsync)}() thrown exception: {ex}");
                return null;
            }

            try
            {
                // A null or malformed JSON value throws here and is caught below, so callers get
                // null rather than an exception.
                McLicenseDetailsData McLicenseDetailsData = JsonSerializer.Deserialize<McLicenseDetailsData>(json);

                // The JSON literal null deserializes to a null object, and a missing
                // McInstallationId makes Trim throw; both end in the catch. Outer braces are
                // trimmed first, so "{0f8fad5b-d9cb-469f-a165-70867728950e}" is parsed as the bare
                // form.
                var result = new McLicenseDetails()
                {
                    HdInstallationId = McLicenseDetailsData!.HdInstallationId,
                    LastUpdateTime = McLicenseDetailsData.LastUpdateTime,
                    McRegistrationCode = McLicenseDetailsData.McRegistrationCode,
                    McInstallationId = Guid.Parse(McLicenseDetailsData.McInstallationId!.Trim('{', '}'))
                };

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to get MC License Details: failed to parse JSON structure '{json}': {ex}");
                return null;
            }
        }

        public async Task SetMcLicenseDetails(McLicenseDetails licenseDetails)
        {
            _logger.LogInformation("Updating MC License Details");

            try
            {
                string json = JsonSerializer.Serialize(licenseDetails);
                var data = new Share.Settings.DataAccess.SettingsData { Name = McLicenseDetailsSettingName, Value = json };
                // SettingsDataColumns.None ignores no column, so the provider sends ValueHasValue
                // as 1 and the Value is written. Failures are logged and rethrown.
                await _settingsDataProvider.UpdateAsync(data, SettingsDataColumns.None, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save MC license details");
                throw;
            }
            _logger.LogInformation("Updated MC License Details");
        }

        public async Task WriteEncryptedKey(byte[] encryptedKey)
        {
            // A null key is ignored, and nothing is written or logged.
            if (encryptedKey == null)
            {
                return;
            }

            // For example, the bytes {1, 2, 3} become "AQID" and are stored as "$9$AQID".
            string json = Convert.ToBase64String(encryptedKey);
            try
            {
                var data = new Share.Settings.DataAccess.SettingsData { Name = EncryptedKeySettingName, Value = EncryptedKeySettingPrefix + json };
                // Any exception from the insert is logged and not passed on, so the caller gets no
                // sign of whether the key was stored.
                await _settingsDataProvider.InsertAsync(data, CancellationToken.None);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to write encrypted key to DB: {nameof(_settingsDataProvider.InsertAsync)}() thrown exception: {ex}");
            }
        }

        public async Task<byte[]?> ReadEncryptedKey()
        {
            string json;
            try
            {
                var settings = (await _settingsDataProvider.GetByNameAsync(EncryptedKeySettingName, CancellationToken.None)).FirstOrDefault();

                if (settings == null)
                {
                    _logger.LogError($"Failed to read encrypted key: {nameof(_settingsDataProvider.GetByNameAsync)}() returned null or empty set");
                    return null;
                }
                json = settings.Value;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to read encrypted key: {nameof(_settingsDataProvider.GetByNameAsync)}() thrown exception: {ex}");
                return null;
            }

            try
            {
                if (!json.StartsWith(EncryptedKeySettingPrefix))
                {
                    _logger.LogError("Failed to read encrypted key: incorrect format");
                    return null;
                }

                // The prefix length is skipped before decoding, so "$9$AQID" yields {1, 2, 3}.
                // Invalid Base64 throws FormatException, which is logged with the stored text and
                // returns null.
                return Convert.FromBase64String(json.Substring(EncryptedKeySettingPrefix.Length));
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to read encrypted key: failed to parse '{json}': {ex}");
                return null;
            }
        }

        public async Task<string> GetLandanixTokenKey()
        {
            try
            {
                var setting = (await _settingsDataProvider.GetByNameAsync(LandanixTokenKey, CancellationToken.None)).FirstOrDefault();

                if (setting == null)
                {
                    _logger.LogError($"Failed to get landanix token key: {nameof(_settingsDataProvider.GetByNameAsync)}() returned null or empty set");
                    return null;
                }
                // The stored text is returned as is, with no prefix check or decoding.
                return setting.Value;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to get landanix token key: GetByNameAsync() thrown exception: {ex}", ex);
                return null;
            }
        }

        public async Task<System.Collections.Generic.Dictionary <string, string>> SearchByName(string name, CancellationToken cancellationToken)
        {
            var settings = await _settingsDataProvider.SearchByNameAsync(name, cancellationToken);

            // ToDictionary throws ArgumentException if two rows share a name, and that exception
            // reaches the caller because this method has no catch.
            return settings.ToDictionary(r => r.Name, r => r.Value);            
        }

        public async Task<System.Collections.Generic.Dictionary <string, string>> GetByNamesAsync(string[] names, CancellationToken cancellationToken)
        {
            // SettingsDataProvider sends the names as a table-valued filter and throws
            // ArgumentNullException for a null array.
            var settings = await _settingsDataProvider.GetByNamesAsync(names, cancellationToken);

            return settings.ToDictionary(r => r.Name, r => r.Value);
        }

        public async Task UpsertBulkAsync(System.Collections.Generic.Dictionary <string, string> settings, CancellationToken cancellationToken)
        {
            // Each key/value pair becomes one row. A null value makes SettingsDataProvider throw
            // while it builds its table, because its Value column disallows DBNull. The row count
            // the provider returns is dropped.
            var records = settings.Select(kvp => new Share.Settings.DataAccess.SettingsData { Name = kvp.Key, Value = kvp.Value }).ToList();

            await _settingsDataProvider.UpsertBulkAsync(records, cancellationToken);
        }
    }
}
