/*
 * A single sign-on group: the constructor sets GroupKind, and the class adds an SSO connection id.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
	public class SsoUserGroup : UserGroup
	{
		public SsoUserGroup()
		{
			GroupKind = UserGroupKind.SsoGroup;
		}

		public string SsoConnectionId { get; set; }
	}
}
