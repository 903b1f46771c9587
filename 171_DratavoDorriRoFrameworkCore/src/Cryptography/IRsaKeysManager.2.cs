/*
 * Internal contract for fetching an RSA key by string name and for persisting keys.
 */
namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
	using System.Security.Cryptography;

	internal interface IRsaKeysManager
	{
		bool TryGetKey(string keyName, out IRsaKey key);

		void SaveKeys();
	}
}
