/*
 * Transfer outcomes and states, numbered by position from Success 0 to UnknownError 22. Because
 * FinishedWithSuccess shares the value 0 with Success, the two compare equal, and ToString on that
 * value may return either name. Inserting a member before UnknownError renumbers the members that
 * follow it.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer
{
    public enum FileTransferStatus
    {
        Success,
        InProgress,
        Failed,
        FailedTimeout,
        FailedFileIO,
        FailedSocketIO,
        FailedDs,
        RoomClosed,
        UserLeftRoom,
        CancelledDueToMcDeviceLeftSession,
        CancelledDueToRoomClosed,
        Completed,
        ConnectionError,
        FailMcRequestTimeout,
        FailMcTransferFailed,
        FailMcTransferTimeout,
        FailTechnicianLeftRoom,
        FileError,
        Ok,
        SendError,
        StorageError,
        Timeout,
        UnknownError,
        // The transfer sessions report Success; the service reads it under this name.
        FinishedWithSuccess = Success
    }
}
