/*
 * Tunable limits for chunked file transfer: the chunk size range, the acknowledgement window and
 * the room keep-alive interval in milliseconds.
 */
namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

public class FileTransferSettings
{
    public long MinChunkSize { get; set; }
    public long MaxChunkSize { get; set; }
    public int AcknowledgementWindow { get; set; } //number of allowed chunks in transfer without single ack
    public int RoomKeepAliveMs { get; set; }
}
