/*
 * Looks up devices by MAC address, relying on MacAddressValidator for both the key and the
 * applicability test.
 */
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Core;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

internal class DeviceDetailsMacAddressCacheStrategy : BaseDeviceDetailsStrategy
{
    public DeviceDetailsMacAddressCacheStrategy(IXSightCookRepository repository)
        : base(repository)
    {
    }

    public override string GetCacheKey(McDeviceInfo deviceInfo)
    {
        // The key is the validator's result rather than the raw input, and the same value goes to
        // the repository, so cache and database see one form of the address.
        return MacAddressValidator.GetValidOrDefault(deviceInfo.Mac);
    }

    public override bool IsApplicable(McDeviceInfo deviceInfo)
    {
        return MacAddressValidator.Validate(deviceInfo.Mac);
    }

    protected override Task<McDeviceInfo> GetFullDetailsInternal(
        McDeviceInfo deviceInfo,
        CancellationToken cancellationToken)
    {
        return Repository.GetMcDeviceByMac(GetCacheKey(deviceInfo), cancellationToken);
    }
}
