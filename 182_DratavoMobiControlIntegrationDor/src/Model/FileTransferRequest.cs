/*
 * Describes one transfer to start: the destination side, the device, the source and destination
 * paths, and an ExternalTransferId that also appears on the response and progress types.
 */
namespace Dratavo.MobiControl.Integration.DorriRo.RPC.Model
{
    public class FileTransferRequest
    {
        public FileTransferDestination Destination { get; set; }
        public string DeviceId { get; set; }
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public string ExternalTransferId { get; set; }
    }
}
