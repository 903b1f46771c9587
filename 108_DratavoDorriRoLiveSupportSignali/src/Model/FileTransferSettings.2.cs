/*
 * Plain settable options: chunk size bounds, an acknowledgement window size and a room keep-alive
 * period.
 */
namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model
{
    public class FileTransferSettings
    {
        public long MinChunkSize { get; set; }
        public long MaxChunkSize { get; set; }
        public int AcknowledgementWindow { get; set; }
        public int RoomKeepAliveMs { get; set; }
    }
}
