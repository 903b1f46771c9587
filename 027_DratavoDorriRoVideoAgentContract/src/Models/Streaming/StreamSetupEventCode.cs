/*
 * Stream setup event codes are grouped by hundreds: 1xx agent connection, 2xx ONVIF, 3xx RTSP and
 * 4xx stream setup, and a code ending in 00 marks success.
 */
namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

/// <summary>
/// Event code emitted during PrepareAsync
/// </summary>
public enum StreamSetupEventCode
{
    Unknown = 0,
    XvaConnected = 100,
    XvaConnectFailure = 101,
    XvaInternalError = 102,
    OnvifConnected = 200,
    OnvifConnectFailure = 201,
    OnvifInvalidCredentials = 202,
    OnvifInvalidCertificate = 203,
    OnvifInvalidUrl = 204,
    RtspConnected = 300,
    RtspConnectFailure = 301,
    RtspInvalidCredentials = 302,
    RtspInvalidUrl = 303,
    StreamSetUp = 400,
    StreamSetupFailure = 401,
    StreamUnsupportedMedia = 402,
    /// <summary>
    /// 403 ConnectionInfoMissing, like 102 and 204, has no alias.
    /// </summary>
    ConnectionInfoMissing = 403,

    // Other names of the codes above, as the agent and its RTSP session name them.
    StreamSetupStart = XvaConnected,
    /// <summary>
    /// Aliases share values with the named codes, so a switch cannot list an alias and its target
    /// as separate cases, and ToString of a shared value may return either name.
    /// </summary>
    StreamSetupErrorCouldNotFindClientChannel = XvaConnectFailure,
    ConnectionSuccess = OnvifConnected,
    OnvifServerUnavailable = OnvifConnectFailure,
    ConnectionCredentialsMissing = OnvifInvalidCredentials,
    OnvifCertificateUnverifiable = OnvifInvalidCertificate,
    RTSP_CONNECT_SUCCESS = RtspConnected,
    CONNECTION_FAILED = RtspConnectFailure,
    NOT_AUTHORISED = RtspInvalidCredentials,
    MediaStreamingUriInvalid = RtspInvalidUrl,
    Success = StreamSetUp,
    FailedToCreateStream = StreamSetupFailure,
    VideoFormatUnsupported = StreamUnsupportedMedia
}
