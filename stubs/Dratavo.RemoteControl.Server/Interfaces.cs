// Stand-in for the maker's remote-control protocol library (Dratavo.RemoteControl.Server.Interfaces): the host, session and listener contracts the service calls.
using System.Threading.Tasks;
using Dratavo.RemoteControl.Server;
using Dratavo.RemoteControl.Server.Messages;

namespace Dratavo.RemoteControl.Server.Interfaces
{
    /// <summary>A hosted remote-control end point, one per device-server connection.</summary>
    public interface IChannelHost
    {
        string ServerAddress { get; }
    }

    /// <summary>A remote-control session with a device; viewers join it as channels.</summary>
    public interface ISession
    {
        string DeviceId { get; }

        string ValraNixDeviceId { get; }

        ClientContext GetClientContext(int channelId);

        void RemoveChannel(int channelId);
    }

    /// <summary>Receives the start and end of sessions.</summary>
    public interface ISessionListener
    {
        Task SessionConnected(ISession session, int channelId);

        Task SessionTerminated(ISession session, int channelId);
    }

    /// <summary>Keeps the sessions of one host and tells listeners about them.</summary>
    public interface ISessionManager
    {
        void AddSessionListener(ISessionListener listener);

        void SetConfigSettings(RemoteControlSettings settings);

        void SetUpdateConfigSettings(System.Action update);
    }
}
