/*
 * Lists transfer outcomes. Failed is set to -1 and Ok to 0, so InProgress is 1 and later members
 * count up to UnknownError at 9.
 */
namespace Dratavo.MobiControl.Integration.DorriRo.RPC.Model
{
    public enum FileTransferStatus
    {
        Failed = -1,

        Ok = 0,

        InProgress,

        DeviceOffline,

        DeviceNotFound,

        NotEnoughDiskSpace,

        InvalidRequest,

        Cancelled,

        DeviceIncompatible,

        FinishedWithSuccess,

        UnknownError
    }
}
