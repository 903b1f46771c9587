/*
 * Tags a binary frame as data, an acknowledgement or a negative acknowledgement.
 */
namespace Dratavo.Mellerex.SignalingService.Common.Model;

public enum BinaryMessageType
{
    Data = 0,
    Ack = 1,
    Nack = 2
}
