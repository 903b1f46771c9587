/*
 * Base record holding the ids of the devices a dispatch targets.
 */
using System.Collections.Generic;

namespace Ida.Server.Services.FindDevice;

internal record DeviceDispatchRequest
{
    public IReadOnlyList<string> DeviceIds { get; set; }
}
