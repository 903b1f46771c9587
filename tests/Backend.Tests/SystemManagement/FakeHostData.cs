using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;

namespace Backend.Tests.SystemManagement;

/// <summary>
/// The host table in memory; records every update.
/// </summary>
public sealed class FakeHostData : IHostDataProviderEx
{
    public List<HostData> Rows { get; } = new();

    public List<(HostData Value, HostDataColumns IgnoreColumns)> Updates { get; } = new();

    public void Insert(HostData value)
    {
        lock (Rows)
        {
            value.Id = Rows.Count + 1;
            Rows.Add(value);
        }
    }

    public void Update(HostData value, HostDataColumns ignoreColumns)
    {
        lock (Updates)
        {
            Updates.Add((value, ignoreColumns));
        }
    }

    public Task<int> UpdateAsync(HostData value, HostDataColumns ignoreColumns, CancellationToken cancellationToken = default)
    {
        Update(value, ignoreColumns);
        return Task.FromResult(1);
    }

    public Task<HostData> GetByHostPublicIdAsync(Guid hostPublicId, CancellationToken cancellationToken = default)
    {
        lock (Rows)
        {
            return Task.FromResult(Rows.FirstOrDefault(row => row.HostPublicId == hostPublicId));
        }
    }

    public ICollection<HostData> GetAll()
    {
        lock (Rows)
        {
            return Rows.ToList();
        }
    }

    public int ResolveInternalId(Guid publicId) => GetByHostPublicIdAsync(publicId).Result.Id;

    public IDictionary<Guid, int> ResolveInternalIds(IEnumerable<Guid> publicIds) => GetAll().Where(row => publicIds.Contains(row.HostPublicId)).ToDictionary(row => row.HostPublicId, row => row.Id);
}
