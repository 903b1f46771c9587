namespace Ida.Server.Common.Models;

/// <summary>
/// Connection settings of the chat server, read from the global configuration by
/// <see cref="Ida.Server.Common.MellerexConfigurationProvider"/>.
/// </summary>
internal sealed class MellerexConfigModel
{
    public string Host { get; set; }
    public int Port { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string AssistClientProviderId { get; set; }
    public string ClientTokenGrantType { get; set; }
    public string DeviceTokenGrantType { get; set; }
}
