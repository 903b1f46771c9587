// Stands for the OnvifDiscovery package (not served): one device that answered a WS-Discovery probe.
namespace OnvifDiscovery.Models
{
    public class DiscoveryDevice
    {
        public IEnumerable<string> Types { get; internal set; } = [];
        public IEnumerable<string> XAddresses { get; internal set; } = [];
        public string Model { get; internal set; }
        public string Name { get; internal set; }
        public string Mfr { get; internal set; }
        public string Address { get; internal set; }
    }
}
