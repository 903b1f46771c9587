using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface
{
    [GeneratedCode("NG Code Generator", "1.0")]
    [Flags]
    public enum SnapshotDataColumns
        : long
    {
        None                                = 0b0,
        SnapshotId                          = 0b1L,
        DeviceId                            = 0b10L,
        Kind                                = 0b100L,
        Family                              = 0b1000L,
        McDeviceId                          = 0b10000L,
        McConnectionId                      = 0b100000L,
        SnapshotDate                        = 0b1000000L,
        IsSaved                             = 0b10000000L,
        SnapshotPublicId                    = 0b100000000L,
        All                                 = -1L
    }

    [GeneratedCode("NG Code Generator", "1.0")]
    public interface ISnapshotDataProvider
    {
        SnapshotData Get(int? snapshotId);

        ICollection<SnapshotData> GetByDeviceId(string deviceId);

        ICollection<SnapshotData> GetBySnapshotPublicId(Guid snapshotPublicId);

        void Update(SnapshotData value, SnapshotDataColumns ignoreColumns);
    }
}
