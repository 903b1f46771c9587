using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.FileTransfer
{
    public class FileUploadRequest : MellerexMessage
    {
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
        /// <summary>
        /// Room id the attachment belongs
        /// </summary>
        public Guid RoomId { get; set; }
        /// <summary>
        /// The number of file chunks to upload
        /// </summary>
        public ulong ChunkMax { get; set; }
    }
}
