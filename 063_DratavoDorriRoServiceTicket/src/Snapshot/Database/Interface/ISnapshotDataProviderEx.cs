/*
 * Combines the snapshot data provider with public-id mapping and adds UpdateSnapshot, which takes
 * Update's ignore-column flags.
 */
namespace Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface;

using Dratavo.DorriRo.Framework.Core.DataProviders;

public interface ISnapshotDataProviderEx
    : ISnapshotDataProvider, IDataProviderWithPublicIdMapping
{
    void UpdateSnapshot(SnapshotData value, SnapshotDataColumns ignoreColumns);
}
