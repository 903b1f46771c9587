/*
 * Typed settings contract: license details, an encrypted key as raw bytes, a token string, and
 * dictionary-based search, lookup and bulk upsert keyed by setting name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

namespace Dratavo.DorriRo.LiveSupport.Share.Settings
{
    public interface ISettingsDataProvider
    {
        Task<McLicenseDetails> GetMcLicenseDetails();
        
        Task SetMcLicenseDetails(McLicenseDetails licenseDetails);
        
        /// <summary>
        /// The SQL implementation stores these bytes as prefixed Base64 text, so ReadEncryptedKey
        /// returns null for values written any other way.
        /// </summary>
        Task WriteEncryptedKey(byte[] encryptedKey);
        Task<byte[]> ReadEncryptedKey();
        Task<string> GetLandanixTokenKey();

        Task<Dictionary<string, string>> SearchByName(string name, CancellationToken cancellationToken);
        Task<Dictionary<string, string>> GetByNamesAsync(string[] names, CancellationToken cancellationToken);
        Task UpsertBulkAsync(Dictionary<string, string> settings, CancellationToken cancellationToken);

        Task UpdateDeviceAttachmentsConfig(DeviceAttachmentsConfig config, CancellationToken cancellationToken);
    }
}
