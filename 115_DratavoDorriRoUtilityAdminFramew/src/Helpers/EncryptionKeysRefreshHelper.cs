using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Helpers;

/// <summary>
/// Regenerating the encryption keys re-encrypts every stored secret in the system database with
/// new keys. The key store's schema is not part of this code base, so the request is refused
/// with a message and nothing is changed.
/// </summary>
public class EncryptionKeysRefreshHelper
{
    private readonly string _systemDbConnectionString;
    private readonly IEncryptionManager _encryptionManager;

    public EncryptionKeysRefreshHelper(string systemDbConnectionString, IEncryptionManager encryptionManager)
    {
        _systemDbConnectionString = systemDbConnectionString;
        _encryptionManager = encryptionManager;
    }

    public Task<(bool KeysRegenerated, string ErrorMessage)> RegenerateEncryptionKeys(bool force)
    {
        return Task.FromResult((false, "Key regeneration is not available in this build."));
    }
}
