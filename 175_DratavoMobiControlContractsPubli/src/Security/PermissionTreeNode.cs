/*
 * A tree node with a name and a permission; ChildNodes nests further nodes recursively.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class PermissionTreeNode
	{
		public string Name { get; set; }
		public string Permission { get; set; }
		public PermissionTreeNode[] ChildNodes { get; set; }
	}
}
