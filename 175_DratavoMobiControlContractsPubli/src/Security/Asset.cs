/*
 * Identifies an asset by its type and a reference id string.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
	public class Asset 
	{
		public AssetType Type { get; set; }
		public string RefId { get; set; }
	}
}
