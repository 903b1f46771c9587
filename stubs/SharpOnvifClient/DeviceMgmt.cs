// Stands for the SharpOnvifClient package (not served): the ONVIF device-management service
// contract, its WCF client and the data classes of the operations the video agent calls
// (GetSystemDateAndTime, GetServices, GetCapabilities), serialised as ONVIF document/literal SOAP.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace SharpOnvifClient.DeviceMgmt
{
    internal static class Ns
    {
        public const string Tds = "http://www.onvif.org/ver10/device/wsdl";
        public const string Tt = "http://www.onvif.org/ver10/schema";
    }

    [ServiceContract(Namespace = Ns.Tds, ConfigurationName = "SharpOnvifClient.DeviceMgmt.Device")]
    [XmlSerializerFormat(SupportFaults = true)]
    public interface Device
    {
        [OperationContract(Action = Ns.Tds + "/GetSystemDateAndTime", ReplyAction = "*")]
        [return: MessageParameter(Name = "SystemDateAndTime")]
        Task<SystemDateTime> GetSystemDateAndTimeAsync();

        [OperationContract(Action = Ns.Tds + "/GetServices", ReplyAction = "*")]
        Task<GetServicesResponse> GetServicesAsync(GetServicesRequest request);

        [OperationContract(Action = Ns.Tds + "/GetCapabilities", ReplyAction = "*")]
        Task<GetCapabilitiesResponse> GetCapabilitiesAsync(GetCapabilitiesRequest request);
    }

    public class DeviceClient : ClientBase<Device>, Device
    {
        public DeviceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Task<SystemDateTime> GetSystemDateAndTimeAsync() => Channel.GetSystemDateAndTimeAsync();

        public Task<GetServicesResponse> GetServicesAsync(GetServicesRequest request) => Channel.GetServicesAsync(request);

        public Task<GetCapabilitiesResponse> GetCapabilitiesAsync(GetCapabilitiesRequest request) => Channel.GetCapabilitiesAsync(request);
    }

    [MessageContract(WrapperName = "GetServices", WrapperNamespace = Ns.Tds, IsWrapped = true)]
    public class GetServicesRequest
    {
        [MessageBodyMember(Namespace = Ns.Tds, Order = 0)]
        public bool IncludeCapability;
    }

    [MessageContract(WrapperName = "GetServicesResponse", WrapperNamespace = Ns.Tds, IsWrapped = true)]
    public class GetServicesResponse
    {
        [MessageBodyMember(Namespace = Ns.Tds, Order = 0)]
        [XmlElement("Service")]
        public Service[] Service;
    }

    [MessageContract(WrapperName = "GetCapabilities", WrapperNamespace = Ns.Tds, IsWrapped = true)]
    public class GetCapabilitiesRequest
    {
        [MessageBodyMember(Namespace = Ns.Tds, Order = 0)]
        [XmlElement("Category")]
        public string[] Category = ["All"];
    }

    [MessageContract(WrapperName = "GetCapabilitiesResponse", WrapperNamespace = Ns.Tds, IsWrapped = true)]
    public class GetCapabilitiesResponse
    {
        [MessageBodyMember(Namespace = Ns.Tds, Order = 0)]
        public Capabilities Capabilities;
    }

    [XmlType(Namespace = Ns.Tds)]
    public class Service
    {
        public string Namespace { get; set; }
        public string XAddr { get; set; }
        public OnvifVersion Version { get; set; }
    }

    [XmlType("OnvifVersion", Namespace = Ns.Tt)]
    public class OnvifVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Capabilities
    {
        public MediaCapabilities Media { get; set; }
        public PTZCapabilities PTZ { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class MediaCapabilities
    {
        public string XAddr { get; set; }
        public RealTimeStreamingCapabilities StreamingCapabilities { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class RealTimeStreamingCapabilities
    {
        public bool RTPMulticast { get; set; }
        public bool RTP_TCP { get; set; }
        public bool RTP_RTSP_TCP { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class PTZCapabilities
    {
        public string XAddr { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class SystemDateTime
    {
        public string DateTimeType { get; set; }
        public bool DaylightSavings { get; set; }
        public OnvifDateTime UTCDateTime { get; set; }
    }

    [XmlType("DateTime", Namespace = Ns.Tt)]
    public class OnvifDateTime
    {
        public Time Time { get; set; }
        public Date Date { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Time
    {
        public int Hour { get; set; }
        public int Minute { get; set; }
        public int Second { get; set; }
    }

    [XmlType(Namespace = Ns.Tt)]
    public class Date
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
    }
}
