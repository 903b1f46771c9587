/*
 * Describes one content file by name, extension, version and status; Size is a long, so sizes past
 * the int range fit.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class ContentFile
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public long Size { get; set; }

        public string Version { get; set; }

        public ContentStatus Status { get; set; }
    }
}
