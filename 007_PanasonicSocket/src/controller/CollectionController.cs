/*
 * Serves the socket's data requests and forwards connection and event calls to the status handler.
 * Before each fetch, OnPreGetData builds a new collector, so every battery answer reflects a fresh
 * device read. When the startup probe failed, no collector is made and battery requests return an
 * empty list. GetData answers one key at a time, while GetInfo assembles all three answers into
 * one JSON object.
 */
using Newtonsoft.Json.Linq;
using PanasonicSocket.collectors;
using PanasonicSocket.Utils;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;

namespace PanasonicSocket.controller
{
    internal sealed class CollectionController : IFeature
    {
        private readonly ILogger<CollectionController> _logger;
        private readonly DorriroStatusHandler _handler;
        private readonly ITransmitter transmitter;

        /// <summary>
        /// Null until the first OnPreGetData on a probed device, then replaced on each later call.
        /// </summary>
        private BatteryCollector collector;

        public CollectionController(ILogger<CollectionController> logger, DorriroStatusHandler handler, ITransmitter transmitter)
        {
            _logger = logger;
            _handler = handler;
            this.transmitter = transmitter;
        }

        public override void OnPreGetData()
        {
            if (Program.IsSmartBattery)
            {
                collector = new BatteryCollector();
            }
        }

        public override object GetData(Request request)
        {
            _logger.LogInformation("Fetching data for {Key}", request.key);

            // Keys are the short names from Constants. Any other key throws, so callers get an
            // exception rather than an empty result.
            object result = request.key switch
            {
                Constants.SockInfo => $"{Constants.Host}.{Constants.Type}:{typeof(IXtSocket).Assembly.GetName().Version}",
                Constants.BatteryInfo => collector?.BatteryInfoList() ?? new List<models.BatteryInfo>(),
                Constants.Manufacturer => Constants.ManufacturerId,
                _ => throw new Exception("not valid request")
            };

            // The @ destructures the result, so list entries are logged field by field.
            _logger.LogInformation("Result: {@Data}", result);

            return result;
        }

        public override void OnPostGetData()
        {
        }

        public JObject GetInfo(List<Request> attributes)
        {
            var version = typeof(IXtSocket).Assembly.GetName().Version.ToString();
            var sockInfo = $"{Constants.Host}.{Constants.Type}:{version}";

            return new JObject
            {
                [Constants.Manufacturer] = Constants.ManufacturerId,
                [Constants.SockInfo] = sockInfo,
                [Constants.BatteryInfo] = JArray.FromObject(new BatteryCollector().BatteryInfoList()),
            };
        }

        public override void OnMessageReceived(string from, string message)
        {
        }

        public override bool Init(JObject parameters) => true;

        public override void OnConnected(string name) => _handler.OnConnected(name);

        public override void OnDisconnected(string name) => _handler.OnDisconnected(name);

        public override void StartEvent(List<string> features) => _handler.StartEvent(features);

        public override void StopEvent(List<string> features) => _handler.StopEvent(features);
    }
}
