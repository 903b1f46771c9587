/*
 * A single sign-on user whose constructor only sets Kind to SsoUser.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals
{
	public class SsoUser : User
	{
		public SsoUser()
		{
			Kind = UserKind.SsoUser;
		}
	}
}
