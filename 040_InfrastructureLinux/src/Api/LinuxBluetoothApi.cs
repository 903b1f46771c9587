/*
 * Supplies Bluetooth information to callers of the external API abstraction as an async stream
 * that completes at once without yielding any item.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Application.Abstractions;
using Domain.ValueObjects;
using Infrastructure.Linux.Utils;

namespace Infrastructure.Linux.Api;

public sealed class LinuxBluetoothApi : IExternalApi<BluetoothInfo>
{
    public async IAsyncEnumerable<BluetoothInfo> Fetch()
    {
        await Task.CompletedTask;
        yield break;
    }
}
