/*
 * Names one permission; the name is its only field.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class Permission
	{
		public string Name { get; set; }
	}
}
