/*
 * Upload reply with the attachment id, chunk position, acknowledgement window and an optional
 * Start value.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.FileTransfer
{
    public class FileUploadResponse : MellerexMessage
    {
        public Guid Id { get; set; }
        /// <summary>
        /// The last sent chunk index
        /// </summary>
        public ulong Chunk { get; set; }
        public uint AckWindow { get; set; }
        public ulong? Start { get; set; }
    }
}
