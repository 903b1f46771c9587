using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Information about content files for a device.
    /// </summary>
    public class ContentInfoMsg : Message
    {
        public ContentInfoMsg()
            : base((int)MessageType.ContentInfo)
        {
        }

        /// <summary>
        /// One version of a content file.
        /// </summary>
        public class ContentItemInfo
        {
            public int FileId { get; set; }

            public int VersionNo { get; set; }
        }
    }
}
