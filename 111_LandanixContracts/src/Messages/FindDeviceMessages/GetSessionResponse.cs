/*
 * Carries the sessions listed for a device, adding them to the DeviceInfoRequest base.
 */
using System;
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetSessionResponse"/> successful response JSON body.
/// </summary>
public record GetSessionResponse : DeviceInfoRequest
{
    /// <summary>
    /// Starts as an empty array, so a body without sessLst yields no sessions rather than null; an
    /// explicit null still replaces it.
    /// </summary>
    private SessionInfo[] _sessions = Array.Empty<SessionInfo>();

    [JsonPropertyName("sessLst")]
    public SessionInfo[] Sessions { get => _sessions; set => _sessions = value; }
}
