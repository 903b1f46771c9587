using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;

namespace Application.Features.LiveView.Monitors.CustomMonitors;

/// <summary>
/// Pushes values that a program sends over the XT socket to every event topic registered for that
/// program and key.
/// </summary>
public class XtSocketEventListener : XTSockListener
{
    public void OnDisconnected(string packageName)
    {
    }

    private readonly ILiveViewDataStore _dataStore;

    public XtSocketEventListener(ILiveViewDataStore dataStore)
    {
        _dataStore = dataStore;
    }

    public void OnEvent(string from, XTSResponse data)
    {
        var topics = _dataStore.GetEventTopics();
        foreach (var topic in topics)
        {
            // A single event can feed several topics that share the same program and key.
            if (topic.ProgramId == from && topic.Key == data.key)
            {
                var value = data?.value;
                if (value != null)
                {
                    _dataStore.PushResult(topic, new LiveViewResult(value));
                }
            }
        }
    }

    public void OnMessage(string from, XTSResponse message)
    {
    }
}

/// <summary>
/// Requests one key from a program over the XT socket on every period and converts the reply to the
/// topic's declared type.
/// </summary>
public sealed class XtSocketMonitor(
    ILogger<XtSocketMonitor> logger,
    IXtSockService xtSockService)
    : IPeriodicMonitor
{
    private TopicIdentifier _topic;
    
    public void Initialize(TopicIdentifier topic)
    {
        _topic = topic;
    }

    public async Task<LiveViewResult> Monitor()
    {
        var ipc = await xtSockService.GetXtSock(_topic);
        // With no connection, the service supplies the specific error that explains why.
        if (ipc == null)
        {
            var error = xtSockService.GetXtSError(_topic);
            return new LiveViewResult(error);
        }

        var results = await ipc.RequestDataAsync([new Request(_topic.Key)])
                      ?? new Dictionary<string, XTSResponse>();
        if (results.TryGetValue(_topic.Key, out var result) == false)
        {
            logger.LogError("XT socket response didn't contain the requested key");
            return new LiveViewResult(LiveViewErrors.ErrorFieldTypeMissingOrWrong);
        }

        if (result.error != null)
        {
            logger.LogError("{ProgramId}: failed to collect {Key} => {Error}",
                _topic.ProgramId, _topic.Key, result.error);
            return new LiveViewResult(LiveViewErrors.ErrorFieldTypeMissingOrWrong);
        }

        if (result.GetValue() == null)
        {
            logger.LogError("{ProgramId}: failed to collect {Key} => socket returned null",
                _topic.ProgramId, _topic.Key);
            return new LiveViewResult(LiveViewErrors.ErrorFieldTypeMissingOrWrong);
        }

        switch (_topic.DataType)
        {
            case DataTypeKind.Integer:
            {
                // Integers are parsed as long, so values beyond int range are still accepted.
                if (long.TryParse(result.value, out long number))
                {
                    return new LiveViewResult(number);
                }
                return new LiveViewResult(LiveViewErrors.DataTypeMismatch);
            }
            case DataTypeKind.Float1:
            case DataTypeKind.Float2:
            case DataTypeKind.Float3:
            case DataTypeKind.Float4:
            {
                if (float.TryParse(result.value, out float floatVal))
                {
                    // The Float1 to Float4 kinds differ only in how many decimal places are kept
                    // when rounding.
                    return new LiveViewResult((float)Math.Round(floatVal, _topic.DataType.GetPrecision()));
                }
                return new LiveViewResult(LiveViewErrors.DataTypeMismatch);
            }
            case DataTypeKind.String:
            {
                // A String topic rejects values that parse as numbers, so a numeric reply is
                // reported as a type mismatch instead of being passed on as text.
                bool isNumber = long.TryParse(result.value, out _);
                bool isDouble = double.TryParse(result.value, out _);
                if (isNumber || isDouble)
                {
                    return new LiveViewResult(LiveViewErrors.DataTypeMismatch);
                }
                return new LiveViewResult($"{result.GetValue()}");
            }
            default:
            {
                logger.LogError("Dtype of {DataType1} is not the same as {DataType2}",
                    $"{result.GetValue()}", _topic.DataType);
                return new LiveViewResult(LiveViewErrors.DataTypeMismatch);
            }
        }
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
