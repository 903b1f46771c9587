/*
 * A permission tree for one role type and optionally one asset type, with its root node.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class PermissionTree
	{
		public string Name { get; set; }
		public PermissionTreeNode RootNode { get; set; }
		public RoleType RoleType { get; set; }
		public AssetType? AssetType { get; set; }
	}
}
