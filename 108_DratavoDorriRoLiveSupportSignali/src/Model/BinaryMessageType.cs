/*
 * Numbers the kinds of binary frames.
 */
namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

public enum BinaryMessageType
{
    Data = 0,
    Ack = 1,
    Nack = 2,
    /// <summary>
    /// FileData, FileAck and FileNack reuse 0, 1 and 2, so one switch cannot list both Data and
    /// FileData as cases.
    /// </summary>
    FileData = Data,
    FileAck = Ack,
    FileNack = Nack
}
