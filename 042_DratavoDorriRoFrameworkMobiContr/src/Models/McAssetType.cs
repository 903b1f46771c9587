/*
 * Kinds of asset with implicit values 0, 1 and 2, so Device is the default.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
	public enum McAssetType
	{
		Device,
		DeviceGroup,
		CatalogueItem
	}
}
