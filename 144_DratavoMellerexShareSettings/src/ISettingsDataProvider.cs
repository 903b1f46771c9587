/*
 * Declares settings operations for license details, an encrypted key, a token key and name/value
 * dictionaries. SqlSettingsDataProvider implements them over the settings table, and its
 * single-item reads return null on failure. Only the dictionary methods take a CancellationToken.
 */
using Dratavo.Mellerex.Share.Model.Configuration;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.Share.Settings
{
    public interface ISettingsDataProvider
    {
        Task<McLicenseDetails?> GetMcLicenseDetails();
        Task SetMcLicenseDetails(McLicenseDetails licenseDetails);
        Task WriteEncryptedKey(byte[]? encryptedKey);
        Task<byte[]?> ReadEncryptedKey();
        Task<string> GetLandanixTokenKey();
        Task<Dictionary<string, string>> SearchByName(string name, CancellationToken cancellationToken);
        Task<Dictionary<string, string>> GetByNamesAsync(string[] names, CancellationToken cancellationToken);
        Task UpsertBulkAsync(Dictionary<string, string> settings, CancellationToken cancellationToken);
    }
}
