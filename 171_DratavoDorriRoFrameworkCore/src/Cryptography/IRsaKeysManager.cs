/*
 * Internal lookup of RSA keys by name, plus a call to persist them.
 */
namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    internal interface IRsaKeysManager
    {
        bool TryGetKey(string keyName, out IRsaKey key);

        void SaveKeys();
    }
}
