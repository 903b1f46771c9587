/*
 * An LDAP user: the constructor sets Kind to LdapUser, and the class adds a connection name,
 * domain, SID, email and hidden flag.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
	public class LdapUser : User
	{
		public LdapUser()
		{
			Kind = UserKind.LdapUser;
		}

		public string LdapConnectionName { get; set; }

		public string DomainName { get; set; }

		public string Sid { get; set; }

		public string EmailAddress { get; set; }

		public bool IsHiddenUser { get; set; }
	}
}
