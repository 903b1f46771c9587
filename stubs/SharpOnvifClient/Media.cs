// Stands for the SharpOnvifClient package (not served): the ONVIF media service contract (ver10),
// its WCF client and the data classes of the profile, encoder-configuration and stream-URI
// operations the video agent calls, serialised as ONVIF document/literal SOAP.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace SharpOnvifClient.Media
{
    internal static class Ns
    {
        public const string Trt = "http://www.onvif.org/ver10/media/wsdl";
        public const string Tt = "http://www.onvif.org/ver10/schema";
    }

    [ServiceContract(Namespace = Ns.Trt, ConfigurationName = "SharpOnvifClient.Media.Media")]
    [XmlSerializerFormat(SupportFaults = true)]
    public interface Media
    {
        [OperationContract(Action = Ns.Trt + "/GetServiceCapabilities", ReplyAction = "*")]
        [return: MessageParameter(Name = "Capabilities")]
        Task<Capabilities> GetServiceCapabilitiesAsync();

        [OperationContract(Action = Ns.Trt + "/GetProfiles", ReplyAction = "*")]
        Task<GetProfilesResponse> GetProfilesAsync(GetProfilesRequest request);

        [OperationContract(Action = Ns.Trt + "/GetProfile", ReplyAction = "*")]
        [return: MessageParameter(Name = "Profile")]
        Task<Profile> GetProfileAsync(string ProfileToken);

        [OperationContract(Action = Ns.Trt + "/CreateProfile", ReplyAction = "*")]
        [return: MessageParameter(Name = "Profile")]
        Task<Profile> CreateProfileAsync(string Name, string Token);

        [OperationContract(Action = Ns.Trt + "/GetVideoSourceConfigurations", ReplyAction = "*")]
        Task<GetVideoSourceConfigurationsResponse> GetVideoSourceConfigurationsAsync(GetVideoSourceConfigurationsRequest request);

        [OperationContract(Action = Ns.Trt + "/GetVideoEncoderConfigurations", ReplyAction = "*")]
        Task<GetVideoEncoderConfigurationsResponse> GetVideoEncoderConfigurationsAsync(GetVideoEncoderConfigurationsRequest request);

        [OperationContract(Action = Ns.Trt + "/GetVideoEncoderConfiguration", ReplyAction = "*")]
        [return: MessageParameter(Name = "Configuration")]
        Task<VideoEncoderConfiguration> GetVideoEncoderConfigurationAsync(string ConfigurationToken);

        [OperationContract(Action = Ns.Trt + "/GetVideoEncoderConfigurationOptions", ReplyAction = "*")]
        [return: MessageParameter(Name = "Options")]
        Task<VideoEncoderConfigurationOptions> GetVideoEncoderConfigurationOptionsAsync(string ConfigurationToken, string ProfileToken);

        [OperationContract(Action = Ns.Trt + "/SetVideoEncoderConfiguration", ReplyAction = "*")]
        Task SetVideoEncoderConfigurationAsync(VideoEncoderConfiguration Configuration, bool ForcePersistence);

        [OperationContract(Action = Ns.Trt + "/AddVideoSourceConfiguration", ReplyAction = "*")]
        Task AddVideoSourceConfigurationAsync(string ProfileToken, string ConfigurationToken);

        [OperationContract(Action = Ns.Trt + "/AddVideoEncoderConfiguration", ReplyAction = "*")]
        Task AddVideoEncoderConfigurationAsync(string ProfileToken, string ConfigurationToken);

        [OperationContract(Action = Ns.Trt + "/AddPTZConfiguration", ReplyAction = "*")]
        Task AddPTZConfigurationAsync(string ProfileToken, string ConfigurationToken);

        [OperationContract(Action = Ns.Trt + "/GetStreamUri", ReplyAction = "*")]
        [return: MessageParameter(Name = "MediaUri")]
        Task<MediaUri> GetStreamUriAsync(StreamSetup StreamSetup, string ProfileToken);
    }

    public class MediaClient : ClientBase<Media>, Media
    {
        public MediaClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Task<Capabilities> GetServiceCapabilitiesAsync() => Channel.GetServiceCapabilitiesAsync();
        public Task<GetProfilesResponse> GetProfilesAsync(GetProfilesRequest request) => Channel.GetProfilesAsync(request);
        public Task<Profile> GetProfileAsync(string ProfileToken) => Channel.GetProfileAsync(ProfileToken);
        public Task<Profile> CreateProfileAsync(string Name, string Token) => Channel.CreateProfileAsync(Name, Token);
        public Task<GetVideoSourceConfigurationsResponse> GetVideoSourceConfigurationsAsync(GetVideoSourceConfigurationsRequest request) => Channel.GetVideoSourceConfigurationsAsync(request);
        public Task<GetVideoEncoderConfigurationsResponse> GetVideoEncoderConfigurationsAsync(GetVideoEncoderConfigurationsRequest request) => Channel.GetVideoEncoderConfigurationsAsync(request);
        public Task<VideoEncoderConfiguration> GetVideoEncoderConfigurationAsync(string ConfigurationToken) => Channel.GetVideoEncoderConfigurationAsync(ConfigurationToken);
        public Task<VideoEncoderConfigurationOptions> GetVideoEncoderConfigurationOptionsAsync(string ConfigurationToken, string ProfileToken) => Channel.GetVideoEncoderConfigurationOptionsAsync(ConfigurationToken, ProfileToken);
        public Task SetVideoEncoderConfigurationAsync(VideoEncoderConfiguration Configuration, bool ForcePersistence) => Channel.SetVideoEncoderConfigurationAsync(Configuration, ForcePersistence);
        public Task AddVideoSourceConfigurationAsync(string ProfileToken, string ConfigurationToken) => Channel.AddVideoSourceConfigurationAsync(ProfileToken, ConfigurationToken);
        public Task AddVideoEncoderConfigurationAsync(string ProfileToken, string ConfigurationToken) => Channel.AddVideoEncoderConfigurationAsync(ProfileToken, ConfigurationToken);
        public Task AddPTZConfigurationAsync(string ProfileToken, string ConfigurationToken) => Channel.AddPTZConfigurationAsync(ProfileToken, ConfigurationToken);
        public Task<MediaUri> GetStreamUriAsync(StreamSetup StreamSetup, string ProfileToken) => Channel.GetStreamUriAsync(StreamSetup, ProfileToken);
    }

    [MessageContract(WrapperName = "GetProfiles", WrapperNamespace = Ns.Trt, IsWrapped = true)]
    public class GetProfilesRequest
    {
    }

    [MessageContract(WrapperName = "GetProfilesResponse", WrapperNamespace = Ns.Trt, IsWrapped = true)]
    public class GetProfilesResponse
    {
        [MessageBodyMember(Namespace = Ns.Trt, Order = 0)]
        [XmlElement("Profiles")]
        public Profile[] Profiles;
    }

    [MessageContract(WrapperName = "GetVideoSourceConfigurations", WrapperNamespace = Ns.Trt, IsWrapped = true)]
    public class GetVideoSourceConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetVideoSourceConfigurationsResponse", WrapperNamespace = Ns.Trt, IsWrapped = true)]
    public class GetVideoSourceConfigurationsResponse
    {
        [MessageBodyMember(Namespace = Ns.Trt, Order = 0)]
        [XmlElement("Configurations")]
        public VideoSourceConfiguration[] Configurations;
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurations", WrapperNamespace = Ns.Trt, IsWrapped = true)]
    public class GetVideoEncoderConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurationsResponse", WrapperNamespace = Ns.Trt, IsWrapped = true)]
    public class GetVideoEncoderConfigurationsResponse
    {
        [MessageBodyMember(Namespace = Ns.Trt, Order = 0)]
        [XmlElement("Configurations")]
        public VideoEncoderConfiguration[] Configurations;
    }

    [XmlType(Namespace = Ns.Trt)]
    public class Capabilities
    {
        public StreamingCapabilities StreamingCapabilities { get; set; }
    }

    [XmlType(Namespace = Ns.Trt)]
    public class StreamingCapabilities
    {
        [XmlAttribute]
        public bool RTPMulticast { get; set; }

        [XmlAttribute]
        public bool RTP_TCP { get; set; }

        [XmlAttribute]
        public bool RTP_RTSP_TCP { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Profile
    {
        public string Name { get; set; }
        public VideoSourceConfiguration VideoSourceConfiguration { get; set; }
        public VideoEncoderConfiguration VideoEncoderConfiguration { get; set; }
        public PTZConfiguration PTZConfiguration { get; set; }

        [XmlAttribute]
        public string token { get; set; }

        [XmlAttribute]
        public bool @fixed { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class VideoSourceConfiguration
    {
        public string Name { get; set; }
        public int UseCount { get; set; }
        public string SourceToken { get; set; }

        [XmlAttribute]
        public string token { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class VideoEncoderConfiguration
    {
        public string Name { get; set; }
        public int UseCount { get; set; }
        public VideoEncoding Encoding { get; set; }
        public VideoResolution Resolution { get; set; }
        public float Quality { get; set; }
        public VideoRateControl RateControl { get; set; }
        public H264Configuration H264 { get; set; }

        [XmlAttribute]
        public string token { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public enum VideoEncoding
    {
        JPEG,
        MPEG4,
        H264
    }

    [XmlType(Namespace = Ns.Tt)]
    public class VideoResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class VideoRateControl
    {
        public int FrameRateLimit { get; set; }
        public int EncodingInterval { get; set; }
        public int BitrateLimit { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class H264Configuration
    {
        public int GovLength { get; set; }
        public string H264Profile { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class VideoEncoderConfigurationOptions
    {
        public H264Options H264 { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class H264Options
    {
        [XmlElement("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable { get; set; }

        public IntRange GovLengthRange { get; set; }
        public IntRange FrameRateRange { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class IntRange
    {
        public int Min { get; set; }
        public int Max { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class FloatRange
    {
        public float Min { get; set; }
        public float Max { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class PTZConfiguration
    {
        public string Name { get; set; }
        public int UseCount { get; set; }
        public string NodeToken { get; set; }
        public PTZSpeed DefaultPTZSpeed { get; set; }
        public PanTiltLimits PanTiltLimits { get; set; }
        public ZoomLimits ZoomLimits { get; set; }

        [XmlAttribute]
        public string token { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class PTZSpeed
    {
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Vector2D
    {
        [XmlAttribute]
        public float x { get; set; }

        [XmlAttribute]
        public float y { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Vector1D
    {
        [XmlAttribute]
        public float x { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class PanTiltLimits
    {
        public Space2DDescription Range { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class ZoomLimits
    {
        public Space1DDescription Range { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Space2DDescription
    {
        public string URI { get; set; }
        public FloatRange XRange { get; set; }
        public FloatRange YRange { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Space1DDescription
    {
        public string URI { get; set; }
        public FloatRange XRange { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class StreamSetup
    {
        public StreamType Stream { get; set; }
        public Transport Transport { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public enum StreamType
    {
        [XmlEnum("RTP-Unicast")] RTPUnicast,
        [XmlEnum("RTP-Multicast")] RTPMulticast
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Transport
    {
        public TransportProtocol Protocol { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public enum TransportProtocol
    {
        UDP,
        TCP,
        RTSP,
        HTTP
    }

    [XmlType(Namespace = Ns.Tt)]
    public class MediaUri
    {
        [XmlElement(DataType = "anyURI")]
        public string Uri { get; set; }
        public bool InvalidAfterConnect { get; set; }
        public bool InvalidAfterReboot { get; set; }
        public string Timeout { get; set; }
    }
}
