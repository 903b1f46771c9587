/*
 * Supplies no VPN data on Linux; Fetch finishes immediately and yields nothing.
 */
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

public sealed class LinuxVpnApi : IExternalApi<VpnInfo> {
    public async IAsyncEnumerable<VpnInfo> Fetch() {
        await Task.CompletedTask;
        yield break;
    }
}
