/*
 * Lets dependency resolution succeed where host data is unavailable by implementing the read-only
 * host provider with members that all throw NotSupportedException, the CurrentHost property
 * included. Each throw takes its exception from one private property.
 */
using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Model;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;

/// <summary>
/// Stub implementation of the <see cref="IReadOnlyHostProvider" /> to avoid dependency injection failures in the XDS.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Stub implementation to avoid DI failures. No logic here to test")]
public class HostProviderStub : IReadOnlyHostProvider
{
    /// <inheritdoc />
    public IEnumerable<HostModel> GetHosts()
    {
        // The method has no yield, so it throws when called, not when the result is enumerated.
        throw NotSupported;
    }

    /// <inheritdoc />
    public IEnumerable<HostModel> GetHosts(bool excludeCurrent, bool excludeInactive)
    {
        throw NotSupported;
    }

    /// <inheritdoc />
    public HostModel? GetHost(Guid id)
    {
        throw NotSupported;
    }

    /// <inheritdoc />
    public ValraNixUri GetValraNixUri()
    {
        throw NotSupported;
    }

    /// <inheritdoc />
    public HostModel? CurrentHost => throw NotSupported;

    /// <summary>
    /// Expression-bodied, so every access builds a new exception instead of sharing one instance
    /// between callers.
    /// </summary>
    private static NotSupportedException NotSupported => new("Accessing host data is not supported outside of the XDS");
}
