/*
 * Routes JSON messages arriving from XAC by their type. A message of type None has its payload
 * UTF-8 encoded and forwarded through the comm service as a binary mux message to a fixed chat
 * destination. A Status message has its payload parsed as a status name and stored in the status
 * handler, after which a ping command is sent toward the UI. Unparsable JSON, null results and all
 * other types are dropped.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Text;
using System.Text.Json;
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.PridaraBus;
using Domain.Enums;

namespace Application.Core.XacBus;

public sealed class XacMessageRouter
{
    private readonly ILogger<XacMessageRouter> _logger;
    private readonly ISender _sender;
    private readonly MellerexStatusHandler _mellerexStatusHandler;
    private readonly ICommManagerService _comm;

    public XacMessageRouter(ILogger<XacMessageRouter> logger, ISender sender, ICommManagerService comm, MellerexStatusHandler mellerexStatusHandler)
    {
        _logger = logger;
        _sender  = sender;
        _comm = comm;
        _mellerexStatusHandler = mellerexStatusHandler;
    }

    public async Task Route(string payload)
    {
        MellerexMessage? response;
        try
        {
           response = JsonSerializer.Deserialize<MellerexMessage>(payload);
        }
        catch (Exception e)
        {
            _logger.LogError("Invalid message received from PRIDARA.XAC: {Message}", e.Message);
            return;
        }
        
        if(response == null) return;
        
        switch (response.Type)
        {
            case MellerexMessageType.None:
            {
                MellerexMuxMsg muxMessage = new MellerexMuxMsg
                {
                    Destination = "net.dratavo.dorriro.chat",
                };
                muxMessage.AddBinaryPayload(SerializeToByteArray(response.Payload));
                await _comm.SendMellerexMux(muxMessage);
                break;
            }
            case MellerexMessageType.Status:
            {
                // Accepts a member name or numeric text, matched case-sensitively. On failure
                // nothing is stored and no ping is sent.
                bool parsed = Enum.TryParse(typeof(MellerexStatus), response.Payload, out object? result);
                if (parsed == false)
                {
                    _logger.LogError("Mellerex Status cannot parse");
                    return;
                }
                var status = (MellerexStatus)result!;
                _mellerexStatusHandler.SetMellerexStatus(status);
                await _sender.Send(new PingPridaraUiCommand());
                break;
            }
        }
        
        
    }

    public static byte[] SerializeToByteArray(string payload)
    {
        // Converts the text to its UTF-8 bytes; for example, "hi" gives the two bytes 0x68 0x69.
        return Encoding.UTF8.GetBytes(payload);
    }
}
