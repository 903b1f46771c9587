namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
	/// <summary>
	/// Encryption key name
	/// </summary>
	public enum EncryptionKeyName
	{
		/// <summary>
		/// Encryption key for account data
		/// </summary>
		Account,

		/// <summary>
		/// Encryption key is email address
		/// </summary>
		Email,

		/// <summary>
		/// Encryption key for Remote Control
		/// </summary>
		RemoteControl,

		/// <summary>
		/// Encryption key for system (centralized)
		/// </summary>
		System,

		/// <summary>
		/// Encryption key for token signing
		/// </summary>
		Token,

		/// <summary>
		/// Encryption key for hosts like mycore embedded browser 
		/// </summary>
		Host,

		/// <summary>
		/// Encryption key for External Incident
		/// </summary>
		ExternalIncident
	}
}
