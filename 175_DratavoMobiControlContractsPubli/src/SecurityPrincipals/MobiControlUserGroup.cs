/*
 * A group whose constructor sets GroupKind to the matching UserGroupKind value; adds an inherited
 * flag.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
	public class MobiControlUserGroup : UserGroup
	{
		public MobiControlUserGroup()
		{
			GroupKind = UserGroupKind.MobiControlGroup;
		}

		public bool IsInherited { get; set; }
	}
}
