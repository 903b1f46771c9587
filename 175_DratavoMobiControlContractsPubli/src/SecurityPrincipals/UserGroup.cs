/*
 * Abstract base for groups; each subclass sets GroupKind in its constructor.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
	public abstract class UserGroup
	{
		public string Name { get; set; }

		public UserGroupKind GroupKind { get; set; }
	}
}
