/*
 * An LDAP group: the constructor sets GroupKind to LdapGroup, and it adds a SID and connection
 * name.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
	public class LdapUserGroup : UserGroup
	{
		public LdapUserGroup()
		{
			GroupKind = UserGroupKind.LdapGroup;
		}

		public string Sid { get; set; }

		public string LdapConnectionName { get; set; }
	}
}
