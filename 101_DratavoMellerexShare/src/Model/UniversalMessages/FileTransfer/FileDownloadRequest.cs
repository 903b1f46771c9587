/*
 * Requests an attachment by id in chunks; Start is nullable, so a starting point is optional.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.FileTransfer
{
    public class FileDownloadRequest : MellerexMessage
    {
        public Guid AttachmentId { get; set; }
        public ulong ChunkMax { get; set; }
        public ulong? Start { get; set; }
    }
}
