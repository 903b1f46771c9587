namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
	/// <summary>
	/// Access to encrypted/decrypted keys
	/// </summary>
	public interface IKeysStorage
	{
		/// <summary>
		/// Reads encrypted keys from different server sources (file, database etc.)
		/// </summary>
		/// <returns>Returns XML Keys</returns>
		string ReadKeys();

		/// <summary>
		/// Saves encrypted keys in different server sources (file, database etc.)
		/// </summary>
		/// <param name="keyData">XML Keys to save.</param>
		void SaveKeys(string keyData);
	}
}
