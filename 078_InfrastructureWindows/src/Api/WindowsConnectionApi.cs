using Application.Abstractions;
using Domain.ValueObjects;
using Windows.Networking.Connectivity;

namespace Infrastructure.Windows.Api;

/// <summary>
/// The kind of link that carries the internet connection, named as the proxy exclusion settings
/// name it ("Ethernet", "Wi-Fi", "Cellular"), or "NA" without one.
/// </summary>
internal sealed class WindowsConnectionApi : IExternalApi<ConnectedNetwork>
{
    public async IAsyncEnumerable<ConnectedNetwork> Fetch()
    {
        await Task.CompletedTask;
        var profile = NetworkInformation.GetInternetConnectionProfile();
        yield return new ConnectedNetwork(profile switch
        {
            null => "NA",
            { IsWlanConnectionProfile: true } => "Wi-Fi",
            { IsWwanConnectionProfile: true } => "Cellular",
            _ => "Ethernet"
        });
    }
}
