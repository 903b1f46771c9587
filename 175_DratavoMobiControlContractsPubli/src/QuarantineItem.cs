/*
 * A quarantined item: its type, name and checksum, and a file size held as a nullable int.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class QuarantineItem
    {
        public QuarantineItemType QuarantineItemType { get; set; }

        public string Name { get; set; }

        public int? FileSize { get; set; }

        public string Checksum { get; set; }
    }
}
