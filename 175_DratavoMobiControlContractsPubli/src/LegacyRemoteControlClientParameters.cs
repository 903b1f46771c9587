/*
 * Wraps the shared remote control session data under a single Params property.
 */
using Dratavo.MobiControl.Contracts.PublicApi.RemoteControl;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class LegacyRemoteControlClientParameters
    {
        public RemoteControlSharedData Params { get; set; }
    }
}
