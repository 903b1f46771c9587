using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface
{
    [GeneratedCode("NG Code Generator", "1.0")]
    public interface ISnapshotSectionDataProvider
    {
        ICollection<SnapshotSectionsData> GetAll();

        ICollection<SnapshotSectionsData> GetByFK_SnapshotSection_ToSnapshot(params int[] filter);

        void Insert(SnapshotSectionsData value);

        void Update(SnapshotSectionsData value, SnapshotSectionDataColumns ignoreColumns);

        void Delete(int? snapshotId);

        IEnumerable<SnapshotSectionsData> GetData(int snapshotId);

        SnapshotSectionsData GetBySectionName(int snapshotId, string sectionName);

        Task<IEnumerable<SnapshotSectionsData>> GetByDataKeyAsync(string dataKey, CancellationToken cancellationToken);
    }
}
