/*
 * Record holding the media streaming capabilities, which must be supplied at creation.
 */
namespace Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media.Capabilities;

public sealed record MediaServiceCapabilities
{
    public required StreamingCapabilities StreamingCapabilities { get; set; }
}
