/*
 * Plain record of a quarantined item's type, name, size and checksum; FileSize is kept as text,
 * not a number.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    public class McQuarantineModel
    {
        public string QuarantineItemType { get; set; }

        public string Name { get; set; }

        public string FileSize { get; set; }

        public string Checksum { get; set; }
    }
}
