using Dratavo.XTSocket.Ipc.Models;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>A consumer's connection to one producer.</summary>
    public interface Ipc
    {
        string ProgramId { get; }
        Dictionary<string, XTSResponse> RequestData(List<Request> requests);
        Task<Dictionary<string, XTSResponse>> RequestDataAsync(List<Request> requests, CancellationToken token = default);
        void RegisterXtsListener(XTSockListener listener, List<string> events);
        Task RegisterXtsListenerAsync(XTSockListener listener, List<string> events, CancellationToken token = default);
        void UnregisterXtsListener(XTSockListener listener);
        Task SendMessageAsync(string message, CancellationToken token = default);
        XTSResponse GetInfo(List<Request> requests);
        bool IsConnected();
        void Disconnect();
    }

    public interface XTSockListener
    {
        void OnEvent(string from, XTSResponse data);
        void OnMessage(string from, XTSResponse message);
        void OnDisconnected(string packageName);
    }

    /// <summary>A producer's data source: answers requests and hears of consumers.</summary>
    public abstract class IFeature
    {
        public virtual void OnPreGetData()
        {
        }

        public abstract object GetData(Request request);

        public virtual void OnPostGetData()
        {
        }

        public virtual void OnMessageReceived(string from, string message)
        {
        }

        public virtual bool Init(JObject parameters) => true;

        public virtual void OnConnected(string name)
        {
        }

        public virtual void OnDisconnected(string name)
        {
        }

        public virtual void StartEvent(List<string> features)
        {
        }

        public virtual void StopEvent(List<string> features)
        {
        }
    }

    /// <summary>A producer's event source: told when consumers subscribe to its events.</summary>
    public abstract class IEventFeature
    {
        public abstract void StartEvent(List<string> features);

        public abstract void StopEvent(List<string> features);
    }
}

namespace Dratavo.XTSocket.Transform.Interfaces
{
    /// <summary>Sends a producer's events to the consumers subscribed to them.</summary>
    public interface ITransmitter
    {
        void SendEvent(string key, object value);
    }
}
