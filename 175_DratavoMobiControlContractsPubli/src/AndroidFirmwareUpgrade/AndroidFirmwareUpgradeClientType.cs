/*
 * Client type for firmware upgrade requests and licenses; None is the zero default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public enum AndroidFirmwareUpgradeClientType
    {
        None = 0,
        Samsung = 1,
        Other = 2
    }
}
