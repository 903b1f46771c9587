// Stands for the vendor's MP4 frame reader (Dratavo.Utilities), which is not available here: no video
// decoder is at hand, so no frame is ever read and callers fall back to their video placeholder image.
using System;
using System.Drawing;
using System.IO;

namespace Dratavo.Utilities
{
    public sealed class Mp4Extractor : IDisposable
    {
        private readonly FileStream m_file;

        public Mp4Extractor(string path)
        {
            m_file = File.OpenRead(path);
        }

        /// <summary>
        /// The next decoded frame, or null when none can be decoded.
        /// </summary>
        public Image ReadNextFrame() => null;

        public void Dispose() => m_file.Dispose();
    }
}
