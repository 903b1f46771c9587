namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
	/// <summary>
	/// Key type describes what key pair we should use to generate keypair
	/// </summary>
	internal enum RsaKeyType
	{
		/// <summary>
		/// Unmanaged cryptography implementation (when encryption algorithm implemented by platform)
		/// </summary>
		Unmanaged,

		/// <summary>
		/// Generates a RSA keypair and save it in a file.
		/// Also requires to generate manually .cspset file 
		/// <para>RSA key pair is saved by current user name</para>
		/// <para>Unix: /var/lib/dorriro_keys</para>
		/// <para>Linux: /var/lib/dorriro_keys</para>
		/// </summary>
		Local,

		/// <summary>
		/// Generates shared RSA keypair and store it in DRATAVO MobiControl database (that is shared between multiple servers)
		/// </summary>
		Shared
	}
}
