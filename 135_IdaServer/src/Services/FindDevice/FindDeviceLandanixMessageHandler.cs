using Dratavo.Comm.Protocol;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Dispatcher that routes FindDevice messages to specific processors
/// Also handles XDS message routing decisions
/// </summary>
internal class FindDeviceLandanixMessageHandler : IFindDeviceLandanixMessageHandler
{
    private readonly Dictionary<string, IFindDeviceMessageProcessor> m_messageTypeToProcessor;

    public FindDeviceLandanixMessageHandler(IEnumerable<IFindDeviceMessageProcessor> processors)
    {
        // ToDictionary throws on duplicate MessageType, so each processor type may be registered
        // only once.
        m_messageTypeToProcessor = processors.ToDictionary(p => p.MessageType);
    }

    /// <summary>
    /// If the message is handled by the LANDANIX this will process it and not send it up to the XDS.
    /// </summary>
    public async Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection)
    {
        // Callers are expected to check IsLandanixMessage first; an unmatched type throws.
        if (!m_messageTypeToProcessor.TryGetValue(message.Type, out var processor))
        {
            throw new InvalidOperationException("Unknown message type " + message.Type);
        }

        await processor.ProcessMessage(message, connection);
    }


    /// <summary>
    /// Is the message for the LANDANIX to handle
    /// </summary>
    public bool IsLandanixMessage(FindDeviceBaseMessage message)
    {
        return m_messageTypeToProcessor.ContainsKey(message.Type);
    }
}
