using Landanix.Contracts;

using System.Collections.Concurrent;

namespace Ida.Server.Common.Models;

/// <summary>
/// Represents a configuration information.
/// </summary>
internal class ConfigInfo
{
    /// <summary>
    /// The configuration change entry.
    /// </summary>
    public ConfigChangeEntry? ChangeEntry { get; set; }
    /// <summary>
    /// The set of devices affected by the configuration change.
    /// </summary>
    public ConcurrentBag<string> Devices { get; init; } = [];
}
