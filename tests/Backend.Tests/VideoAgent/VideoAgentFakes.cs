using System.Collections.Concurrent;
using System.Reflection;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Backend.Tests.VideoAgent;

/// <summary>
/// The back end's end of an agent link: collects the frames the agent sends.
/// </summary>
internal sealed class RecordingClientChannel : IXvaClientChannel
{
    public ConcurrentQueue<StreamFrameMessage> Frames { get; } = new();

    public Task<RegisterResponse> Register(XvaInstance xvaInstance, uint systemTick, string token, string deviceId) =>
        Task.FromResult(new RegisterResponse(RegisterErrorCode.Success));

    public Task SendContainerAsync(int streamId, IEnumerable<Mp4Container> containers) => Task.CompletedTask;

    public Task SendFrameAsync(StreamFrameMessage streamFrame)
    {
        Frames.Enqueue(streamFrame);
        return Task.CompletedTask;
    }

    /// <summary>A connection context whose comm link reports itself connected.</summary>
    public XdsConnectionContext Context() => new(1, ConnectedLink.Create(), this);
}

/// <summary>
/// ICommConnection / IConnection whose only answer is that the link is up.
/// </summary>
public class ConnectedLink : DispatchProxy
{
    public static ICommConnection Create() => Create<ICommConnection, ConnectedLink>();

    protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
    {
        "get_DataLink" => Create<IConnection, ConnectedLink>(),
        "get_IsConnected" => true,
        _ => targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null
    };
}
