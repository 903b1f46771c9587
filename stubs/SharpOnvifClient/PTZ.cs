// Stands for the SharpOnvifClient package (not served): the ONVIF PTZ service contract (ver20),
// its WCF client and the data classes of the capability, configuration, continuous-move, stop and
// status operations the video agent calls, serialised as ONVIF document/literal SOAP.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace SharpOnvifClient.PTZ
{
    internal static class Ns
    {
        public const string Tptz = "http://www.onvif.org/ver20/ptz/wsdl";
        public const string Tt = "http://www.onvif.org/ver10/schema";
    }

    /// <summary>
    /// Declares only five operations of the ONVIF PTZ service, which also defines absolute and
    /// relative moves, presets and node queries.
    /// </summary>
    [ServiceContract(Namespace = Ns.Tptz, ConfigurationName = "SharpOnvifClient.PTZ.PTZ")]
    [XmlSerializerFormat(SupportFaults = true)]
    public interface PTZ
    {
        [OperationContract(Action = Ns.Tptz + "/GetServiceCapabilities", ReplyAction = "*")]
        [return: MessageParameter(Name = "Capabilities")]
        Task<Capabilities> GetServiceCapabilitiesAsync();

        [OperationContract(Action = Ns.Tptz + "/GetConfigurations", ReplyAction = "*")]
        Task<GetConfigurationsResponse> GetConfigurationsAsync(GetConfigurationsRequest request);

        [OperationContract(Action = Ns.Tptz + "/ContinuousMove", ReplyAction = "*")]
        Task<ContinuousMoveResponse> ContinuousMoveAsync(ContinuousMoveRequest request);

        [OperationContract(Action = Ns.Tptz + "/Stop", ReplyAction = "*")]
        Task StopAsync(string ProfileToken, bool PanTilt, bool Zoom);

        [OperationContract(Action = Ns.Tptz + "/GetStatus", ReplyAction = "*")]
        [return: MessageParameter(Name = "PTZStatus")]
        Task<PTZStatus> GetStatusAsync(string ProfileToken);
    }

    public class PTZClient : ClientBase<PTZ>, PTZ
    {
        public PTZClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Task<Capabilities> GetServiceCapabilitiesAsync() => Channel.GetServiceCapabilitiesAsync();
        public Task<GetConfigurationsResponse> GetConfigurationsAsync(GetConfigurationsRequest request) => Channel.GetConfigurationsAsync(request);
        public Task<ContinuousMoveResponse> ContinuousMoveAsync(ContinuousMoveRequest request) => Channel.ContinuousMoveAsync(request);
        public Task StopAsync(string ProfileToken, bool PanTilt, bool Zoom) => Channel.StopAsync(ProfileToken, PanTilt, Zoom);
        public Task<PTZStatus> GetStatusAsync(string ProfileToken) => Channel.GetStatusAsync(ProfileToken);
    }

    [XmlType(Namespace = Ns.Tptz)]
    public class Capabilities
    {
        [XmlAttribute]
        public bool MoveStatus { get; set; }

        [XmlIgnore]
        public bool MoveStatusSpecified { get; set; }
    }

    [MessageContract(WrapperName = "GetConfigurations", WrapperNamespace = Ns.Tptz, IsWrapped = true)]
    public class GetConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetConfigurationsResponse", WrapperNamespace = Ns.Tptz, IsWrapped = true)]
    public class GetConfigurationsResponse
    {
        [MessageBodyMember(Namespace = Ns.Tptz, Order = 0)]
        [XmlElement("PTZConfiguration")]
        public PTZConfiguration[] PTZConfiguration;
    }

    /// <summary>
    /// Keeps only Name, NodeToken and token, whereas the ONVIF schema's PTZConfiguration also
    /// carries default spaces, speeds and limits, which this stub drops.
    /// </summary>
    [XmlType(Namespace = Ns.Tt)]
    public class PTZConfiguration
    {
        public string Name { get; set; }
        public string NodeToken { get; set; }

        [XmlAttribute]
        public string token { get; set; }
    }

    [MessageContract(WrapperName = "ContinuousMove", WrapperNamespace = Ns.Tptz, IsWrapped = true)]
    public class ContinuousMoveRequest
    {
        [MessageBodyMember(Namespace = Ns.Tptz, Order = 0)]
        public string ProfileToken;

        [MessageBodyMember(Namespace = Ns.Tptz, Order = 1)]
        public PTZSpeed Velocity;

        [MessageBodyMember(Namespace = Ns.Tptz, Order = 2)]
        [XmlElement(DataType = "duration")]
        public string Timeout;

        public ContinuousMoveRequest()
        {
        }

        public ContinuousMoveRequest(string ProfileToken, PTZSpeed Velocity, string Timeout)
        {
            this.ProfileToken = ProfileToken;
            this.Velocity = Velocity;
            this.Timeout = Timeout;
        }
    }

    [MessageContract(WrapperName = "ContinuousMoveResponse", WrapperNamespace = Ns.Tptz, IsWrapped = true)]
    public class ContinuousMoveResponse
    {
    }

    [XmlType(Namespace = Ns.Tt)]
    public class PTZSpeed
    {
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }

    /// <summary>
    /// Lacks the space attribute of the ONVIF Vector2D, so no coordinate space is sent and the
    /// device applies its default.
    /// </summary>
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

    /// <summary>
    /// Holds only Position, whereas ONVIF's PTZStatus also reports MoveStatus, Error and UtcTime,
    /// which this stub drops.
    /// </summary>
    [XmlType(Namespace = Ns.Tt)]
    public class PTZStatus
    {
        public PTZVector Position { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class PTZVector
    {
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }
}
