/*
 * Sets the target side of a FileTransferRequest: Device or Backend.
 */
namespace Dratavo.MobiControl.Integration.DorriRo.RPC.Model
{
    public enum FileTransferDestination
    {
        Device,

        Backend
    }
}
