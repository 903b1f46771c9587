using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface
{
    [GeneratedCode("NG Code Generator", "1.0")]
    [Flags]
    public enum SnapshotSectionDataColumns
        : long
    {
        None                                = 0b0,
        SnapshotId                          = 0b1L,
        DataKey                             = 0b10L,
        Data                                = 0b100L,
        All                                 = -1L
    }
}
