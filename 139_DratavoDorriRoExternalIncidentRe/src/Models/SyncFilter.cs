/*
 * Record pairing a set of string device IDs with a set of activity GUIDs, settable only at
 * initialization.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

public record SyncFilter
{
    /// <summary>
    /// No default value is assigned, so both sets stay null unless an object initializer supplies
    /// them.
    /// </summary>
    public HashSet<string> DeviceIds { get; init; }

    public HashSet<Guid> ActivityIds { get; init; }
}
