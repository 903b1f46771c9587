namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
	using System;
	using System.Security.Cryptography;

	/// <summary>
	/// RSA key access for encryption, decryption, sign, verify
	/// </summary>
	public interface IRsaKey
	{
		/// <summary>
		/// Gets AsymmetricAlgorithm representation of RSA key.
		/// </summary>
		RSA AsymmetricKey { get; }

		/// <summary>
		/// Returns max encryption size
		/// </summary>
		/// <returns> Maximum length of payload for encryption in bytes for single encryption operation </returns>
		int GetMaxPayloadLength();

		/// <summary>
		/// Create Base64 encoded string with sign.
		/// <param name="payload"> Data to sign </param>
		/// <param name="useSha256"> <c>true</c> if SHA-256 should be used for sign operation; otherwise MD5 will be used. </param>
		/// <param name="signature"> Returns Base64 encoded signature </param>
		/// <returns> <c>true</c> if success otherwise <c>false</c> </returns>
		/// </summary>
		bool TrySign64(string payload, bool useSha256, out string signature);

		/// <summary>
		/// Create Base64 encoded string with sign.
		/// <param name="payload"> Data to verify </param>
		/// <param name="signature"> Data signature to verify against </param>
		/// <param name="verificationResult"> Sign check result. This outcome lies outside this function's error handling logic. Returns <c>false</c> when verifyication fails or this function exits in an exceptional manner. </param>
		/// <returns> <c>true</c> if verification completes without errors, otherwise <c>false</c> - an exception has occurred </returns>
		/// </summary>
		bool TryVerifySigning64(string payload, string signature, out bool verificationResult);

		/// <summary>
		/// Encrypt a string and convert it on Base64 string.
		/// <param name="payload"> A string to encrypt. </param>
		/// <param name="result"> The resultant Base64  String </param>
		/// <returns> <c>true</c> if success otherwise <c>false</c> </returns>
		/// </summary>
		bool TryEncrypt64(string payload, out string result);

		/// <summary>
		/// Decrypt a string from Base64 string.
		/// <param name="payload"> A Base64 String to decrypt. </param>
		/// <param name="result"> The resultant UTF8 string </param>
		/// <returns> <c>true</c> if success otherwise <c>false</c> </returns>
		/// </summary>
		bool TryDecrypt64(string payload, out string result);

		/// <summary>
		/// Encrypt a long payload exceeding the upper boundary defined by <see cref="IRsaKey.GetMaxPayloadLength"/>.
		/// <param name="payload"> A string to encrypt. </param>
		/// <param name="result"> The resultant Base64  String </param>
		/// <returns> <c>true</c> if success otherwise <c>false</c> </returns>
		/// </summary>
		bool TryEncryptLongPayload(string payload, out string result);

		/// <summary>
		/// Decrypt a long payload exceeding the upper boundary defined by <see cref="IRsaKey.GetMaxPayloadLength"/>.
		/// <param name="payload"> A Base64 String to decrypt. </param>
		/// <param name="result"> The resultant UTF8 string </param>
		/// <returns> <c>true</c> if success otherwise <c>false</c> </returns>
		/// </summary>
		bool TryDecryptLongPayload(string payload, out string result);
		
		/// <summary>
		/// Encrypts the byte array and returns the encypted data
		/// </summary>
		/// <param name="plainText">The byte array to encrypt</param>
		/// <returns>Encrypted byte array</returns>
		byte[] EncryptArray(byte[] plainText);

		/// <summary>
		/// Decrypts the byte array and returns the decypted data
		/// </summary>
		/// <param name="cipherText">The byte array to decrypt</param>
		/// <returns>Decrypted byte array</returns>
		byte[] DecryptArray(byte[] cipherText);
		
		/// <summary>
		/// Encrypts the string and returns the encypted data
		/// </summary>
		/// <param name="plainText">The string to encrypt</param>
		/// <returns>Encrypted string</returns>
		string EncryptString(string plainText);

		/// <summary>
		/// Decrypts the byte array and returns the decypted data
		/// </summary>
		/// <param name="cipherText">The string to decrypt</param>
		/// <returns>Decrypted string</returns>
		string DecryptString(string cipherText);

		/// <summary>
		/// Returns the public key 
		/// </summary>
		/// <returns>Public key</returns>
		byte[] GetPublicKey();

		/// <summary>
		/// Returns the public key represented as Base64 string
		/// </summary>
		/// <returns>Public key</returns>
		string GetPublicKeyAsBase64String();
		
		/// <summary>
		/// Regenerate keys
		/// </summary>
		void Regenerate();
	}
}
