/*
 * One permission's allowed flag for a role on a given asset.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class UserRight 
	{
		public string Permission { get; set; }
		public bool IsAllowed { get; set; }
		public RoleType Role { get; set; }
		public Asset Asset { get; set; }
	}
}
