using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users
{
	/// <summary>
	/// A user model (application user).
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum UserKind
	{
		/// <summary>
		/// System.Text.Json writes these values by name, so renaming a member changes the
		/// serialized form.
		/// </summary>
		MobiControlUser,
		LdapUser,
		SsoUser,
		SsoLdapUser,
		SsoThirdPartyUser,
		SsoAzureUser
	}
}
