/*
 * Fetch ends at once without yielding, so every caller receives an empty ConnectedNetwork
 * sequence.
 */
using System.Runtime.CompilerServices;
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux.Api;

public sealed class LinuxConnectionApi : IExternalApi<ConnectedNetwork>
{
  public async IAsyncEnumerable<ConnectedNetwork> Fetch()
  {
    await Task.CompletedTask;
    yield break;
  }
}
