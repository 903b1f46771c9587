using System.Collections.Concurrent;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;
using Dratavo.XTSocket.Transform.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dratavo.XTSocket;

/// <summary>What a producer is built from: its socket details, plug-ins and feature.</summary>
public sealed class XtSockProducerBuilder
{
    private readonly IServiceCollection _services;

    internal XtSockProducerBuilder(IServiceCollection services) => _services = services;

    internal SocketConfig Config { get; private set; }
    internal List<Plugin> Plugins { get; } = [];

    public XtSockProducerBuilder AddIFeature<T>() where T : IFeature
    {
        _services.AddSingleton<IFeature>(sp => ActivatorUtilities.GetServiceOrCreateInstance<T>(sp));
        return this;
    }

    public XtSockProducerBuilder AdvertisePlugins(List<Plugin> plugins)
    {
        Plugins.AddRange(plugins);
        return this;
    }

    public XtSockProducerBuilder AddSocketDetails(SocketConfig config)
    {
        Config = config;
        return this;
    }
}

/// <summary>
/// A producer: binds /tmp/net.dratavo.&lt;programId&gt;, answers discovery, requests (through the
/// feature) and messages, and sends events to the consumers that subscribed to them.
/// </summary>
internal sealed class XtSockProducer : BackgroundService, ITransmitter
{
    private readonly XtSockProducerBuilder _builder;
    private readonly ISocketBinding _binding;
    private readonly IServiceProvider _provider;
    private readonly ICallerInfo _callerInfo;
    private readonly ILogger<XtSockProducer> _logger;
    private readonly ConcurrentDictionary<Connection, byte> _connections = new();

    public XtSockProducer(XtSockProducerBuilder builder, ISocketBinding binding, IServiceProvider provider,
        ICallerInfo callerInfo, ILogger<XtSockProducer> logger)
    {
        _builder = builder;
        _binding = binding;
        _provider = provider;
        _callerInfo = callerInfo;
        _logger = logger;
    }

    private IFeature Feature => _provider.GetService<IFeature>();

    private Socket Details => new()
    {
        ProgramId = _builder.Config.ProgramId,
        Host = _builder.Config.Host,
        Type = _builder.Config.Type,
        SchemaJson = System.Text.Json.JsonSerializer.Serialize(_builder.Plugins.Select(p => p.ToSchema(_builder.Config.ProgramId)).ToList())
    };

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _binding.Bind(_builder.Config.ProgramId);
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                var server = _binding.CreateServerSocket();
                if (server == null)
                {
                    break;
                }

                await server.ListenForConnectionAsync(stoppingToken).ConfigureAwait(false);
                if (stoppingToken.IsCancellationRequested)
                {
                    server.Dispose();
                    break;
                }

                _ = Task.Run(() => Serve(new Connection(server), stoppingToken), stoppingToken);
            }
        }
        finally
        {
            _binding.Unbind();
            File.Delete("/tmp/net.dratavo." + _builder.Config.ProgramId);
            foreach (var connection in _connections.Keys)
            {
                connection.Socket.Dispose();
            }
        }
    }

    private async Task Serve(Connection connection, CancellationToken token)
    {
        string name = null;
        try
        {
            while (!token.IsCancellationRequested)
            {
                var frame = await Frame.ReadAsync(connection.Socket, token).ConfigureAwait(false);
                if (frame == null)
                {
                    break;
                }

                switch (frame.t)
                {
                    case "info":
                        await connection.Send(new Frame { t = "info", socket = Details }, token).ConfigureAwait(false);
                        return;
                    case "hello":
                        name = _callerInfo.Name(frame.pid) ?? frame.from;
                        _connections[connection] = 0;
                        await connection.Send(new Frame { t = "welcome", from = _builder.Config.ProgramId, pid = Environment.ProcessId, socket = Details }, token).ConfigureAwait(false);
                        Feature?.OnConnected(name);
                        break;
                    case "req":
                        await connection.Send(new Frame { t = "resp", id = frame.id, data = Answer(frame.keys ?? []) }, token).ConfigureAwait(false);
                        break;
                    case "sub":
                        connection.Events.UnionWith(frame.keys ?? []);
                        Feature?.StartEvent(frame.keys ?? []);
                        break;
                    case "unsub":
                        connection.Events.ExceptWith(frame.keys ?? []);
                        Feature?.StopEvent(frame.keys ?? []);
                        break;
                    case "msg":
                        Feature?.OnMessageReceived(name, frame.message);
                        break;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "XT socket connection failed");
        }
        finally
        {
            connection.Socket.Dispose();
            if (_connections.TryRemove(connection, out _))
            {
                Feature?.OnDisconnected(name);
            }
        }
    }

    private Dictionary<string, XTSResponse> Answer(List<string> keys)
    {
        var feature = Feature;
        var result = new Dictionary<string, XTSResponse>();
        feature?.OnPreGetData();
        foreach (var key in keys)
        {
            try
            {
                var value = feature == null ? throw new InvalidOperationException("No feature") : feature.GetData(new Request(key));
                result[key] = new XTSResponse { key = key, value = ToText(value), status = XTSStatus.XTS_STATUS_OK };
            }
            catch (Exception ex)
            {
                result[key] = new XTSResponse { key = key, error = ex.Message, status = XTSStatus.XTS_STATUS_ERROR };
            }
        }

        feature?.OnPostGetData();
        return result;
    }

    private static string ToText(object value) => value switch
    {
        null => null,
        string text => text,
        _ => JsonConvert.SerializeObject(value)
    };

    public void SendEvent(string key, object value)
    {
        var frame = new Frame
        {
            t = "evt",
            data = new() { [key] = new XTSResponse { key = key, value = ToText(value), status = XTSStatus.XTS_STATUS_OK } }
        };
        foreach (var connection in _connections.Keys.Where(c => c.Events.Contains(key)))
        {
            _ = connection.Send(frame, CancellationToken.None);
        }
    }

    private sealed class Connection(IServerSocket socket)
    {
        private readonly SemaphoreSlim _writeLock = new(1, 1);

        public IServerSocket Socket { get; } = socket;
        public HashSet<string> Events { get; } = [];

        public async Task Send(Frame frame, CancellationToken token)
        {
            var bytes = frame.ToBytes();
            await _writeLock.WaitAsync(token).ConfigureAwait(false);
            try
            {
                await Socket.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false);
            }
            finally
            {
                _writeLock.Release();
            }
        }
    }
}
