namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
	using System;

	/// <summary>
	/// Encryption key for encrypting content for DorriRo data needs.
	/// Supports both symmetric and asymmetric keys.
	/// </summary>
	public interface IEncryptionKey
	{
		/// <summary>
		/// Determines if the cipherText is already encrypted using the current key. 
		/// Since Base64 encodes three bytes at a time, there is no need to test each valid length. 
		/// Strings of length 4, 8, 12 and 16 are most common, but 20 and 24 are valid. 
		/// </summary>
		/// <param name="cipherText">Cipher text, which is being checked if it's encrypted</param>
		/// <returns><c>true</c> if encrypted</returns>
		bool IsEncrypted(string cipherText);

		/// <summary>
		/// Encrypts string value to Base64 string.
		/// </summary>
		/// <param name="plainText">String value to encrypt.</param>
		/// <returns>Encrypted Base64 string.</returns>
		string Encrypt(string plainText);

		/// <summary>
		/// Decrypts Base64 string to string value.
		/// </summary>
		/// <param name="cipherText">Encrypted Base64 string.</param>
		/// <returns>Decrypted string value.</returns>
		string Decrypt(string cipherText);

		/// <summary>
		/// Decrypts Base64 string to string value without throwing exceptions in case of any errors.
		/// </summary>
		/// <param name="cipherText">Encrypted Base64 string</param>
		/// <param name="plainText">Decrypted plain text if method succeed, otherwise <c>null</c>.</param>
		/// <returns><c>true</c> if decryption succeeded, <c>false</c> otherwise.</returns>
		bool TryDecrypt(string cipherText, out string plainText);

		/// <summary>
		/// Encrypts byte array value to encrypted byte array.
		/// Input length cannot exceed <see cref="CryptographyService.MaxBytesPerEncryption"/>
		/// </summary>
		/// <param name="plainText">Plain text as byte array.</param>
		/// <returns>Encrypted byte array.</returns>
		byte[] Encrypt(byte[] plainText);

		/// <summary>
		/// Decrypts byte byte encrypted array to byte array.
		/// </summary>
		/// <param name="cipherText">Encrypted byte array.</param>
		/// <returns>Decrypted byte array value.</returns>
		byte[] Decrypt(byte[] cipherText);
	}
}
