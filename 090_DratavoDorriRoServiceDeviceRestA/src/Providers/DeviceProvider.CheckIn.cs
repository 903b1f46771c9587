using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Device;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    public partial class DeviceProvider
    {
        /// <inheritdoc />
        public Task<DeviceCheckinResult> CheckInDevice(string deviceId, bool overrideCheckinThrottle, IEnumerable<string> connectionIds, IIdentity identity, bool watchForCheckin, int? timoutInMillisecons, bool bypassLicenseCheck = false, string assumeRoleTokenId = null)
            => CheckinAsync(connectionIds, assumeRoleTokenId, deviceId, overrideCheckinThrottle, identity, watchForCheckin, timoutInMillisecons, bypassLicenseCheck);
    }
}
