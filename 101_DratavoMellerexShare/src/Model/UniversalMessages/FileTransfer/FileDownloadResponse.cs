using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.FileTransfer
{
    public class FileDownloadResponse : MellerexMessage
    {
        public Guid Id { get; set; }
        public ulong Chunk { get; set; }
        public uint AckWindow { get; set; }
        /// <summary>
        /// Attachment file name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Attachment file size
        /// </summary>
        public ulong Size { get; set; }
        /// <summary>
        /// Attachment file hash code: BASE32(CRC64(file content))
        /// </summary>
        public string Hash { get; set; }
    }
}
