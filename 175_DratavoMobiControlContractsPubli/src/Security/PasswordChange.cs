/*
 * Carries the old and new password for a password change request.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class PasswordChange
	{
		public string OldPassword { get; set; }

		public string NewPassword { get; set; }
	}
}
