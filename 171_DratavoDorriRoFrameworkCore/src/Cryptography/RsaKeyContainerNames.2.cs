namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// RSA key names.
	/// Some keys are obsolete and kept for backward compatibilit
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class RsaKeyContainerNames
	{
		/// <summary>
		/// These strings are the names the RSA key containers are stored under. Renaming one means
		/// keys already saved under the old name are no longer found. The Token key is exposed here
		/// as TokenSigning.
		/// </summary>
		public const string Account = "Dratavo.ValraNix.Account";
		public const string Email = "Dratavo.ValraNix.Email";
		public const string Host = "Dratavo.ValraNix.Host";
		public const string RemoteControl = "Dratavo.ValraNix.RemoteControl";
		public const string TokenSigning = "Dratavo.ValraNix.Token";
		public const string System = "Dratavo.ValraNix.System";
	}
}
