/*
 * Password policy: whether passwords can be changed or reset, whether complexity is enforced,
 * which character classes are required, and an optional minimum length.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class PasswordPolicy
	{
		public bool CanChangePassword { get; set; }
		public int? MinimumPasswordLength { get; set; }
		public bool PasswordsMustIncludeLowercase { get; set; }
		public bool PasswordsMustIncludeUppercase { get; set; }
		public bool PasswordsMustIncludeDigits { get; set; }
		public bool PasswordsMustIncludePunctuation { get; set; }
		public bool CanResetPassword { get; set; }
		public bool EnforcePasswordComplexity { get; set; }
	}
}
