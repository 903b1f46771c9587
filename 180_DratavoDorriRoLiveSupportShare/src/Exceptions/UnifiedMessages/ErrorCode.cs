/*
 * Numeric error codes for unified messages, split into two ranges: general call and room failures
 * count up from 0, and file-transfer and attachment failures count up from 100.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages
{
    public enum ErrorCode
    {
        /// <summary>
        /// Generic is 0, so an unset ErrorCode reads as Generic.
        /// </summary>
        Generic,
        CallExpired,
        PeerDisconnected,
        SetupRequired,
        ExistingCall,
        RequestTimeout,
        ParticipantIsBusy,
        RoomParticipantLimitExceeded,
        Forbidden,
        RoomClosed,
        UserLeftRoom,
        
        /// <summary>
        /// The explicit 100 starts the second range, and each later member is one higher:
        /// FileTransferDisabled is 101 and FileEmpty is 102. Inserting a member anywhere after this
        /// line renumbers every member that follows it.
        /// </summary>
        FileTransferFailed = 100,
        FileTransferDisabled,
        FileEmpty,
        FileTooBig,
        ChunkMaxTooSmall,
        FileSrcPathNotSet,
        FileDstPathNotSet,
        FileTypeNotAllowed,
        AttachmentNotFound,
        AttachmentFileNotFound,
        FileTransferSessionNotFound,
        DsCommConnectionFailure,
        DsCommRpcFailure,
        FileHashEmpty,
        FileExistsOnServer,
        DsFailure,
        FileTransferTimeout,
        FileIOFailed,
        SocketIOFailed,
        FileHashIncorrect,
        PathNotFound,
        DiskFull,
        AttachmentsDisabled,
        DSConnectionFailed,
        DSErrorReturned,
        DestPathNotSet,
        EmptyFile,
        FailedInitialization,
        FileHashIsInvalid,
        FileNotFound,
        FileToTransferNotFound,
        FileTooLarge,
        HashMissing,
        IncorrectChunkMax,
        InternalError,
        InvalidSessionId,
        McDeviceLeftSession,
        NoSuchUserID,
        OwnerLeftSession,
        PeerIsOffline,
        SendFileDiskFull,
        SendFileInvalidFile,
        SendFilePathNotFound,
        SendOperationTimedOut,
        SendRequestOperationTimedOut,
        SessionOwnedByAnotherUser,
        SourcePathNotSet,
        TransferSendFailed,
        Unknown,
        WriteFileFailedDiskFull
    }
}
