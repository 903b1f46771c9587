using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using ParticipantType = Dratavo.DorriRo.LiveSupport.Share.Model.Users.ParticipantType;

namespace Backend.Tests.Participants;

/// <summary>Participant table in memory, in place of the Participant_* procedures.</summary>
public class FakeParticipantDatabase : IParticipantDataProvider
{
    public List<ParticipantData> Rows { get; } = new();
    public List<Guid> Anonymized { get; } = new();
    public List<(Guid Id, string Name)> Renamed { get; } = new();
    public List<(string Search, ParticipantType? Type, int? Take, int? Skip)> Searches { get; } = new();

    private IEnumerable<ParticipantData> WithExternalId(string externalId) => Rows.Where(r => r.ExternalId == externalId).ToList();

    public Task<ParticipantData> GetAsync(Guid id, CancellationToken cancellationToken) => Task.FromResult(Rows.FirstOrDefault(r => r.Id == id));

    public Task<IEnumerable<ParticipantData>> GetByExternalIdAsync(string externalId, CancellationToken cancellationToken) => Task.FromResult(WithExternalId(externalId));

    public Task<IEnumerable<ParticipantData>> GetByExternalIdAsync(IEnumerable<string> externalIds, CancellationToken cancellationToken) =>
        Task.FromResult<IEnumerable<ParticipantData>>(externalIds.SelectMany(WithExternalId).ToList());

    public Task<ParticipantData> GetOrCreateParticipantByExternalIdAsync(string externalId, string displayName, int participantType, CancellationToken cancellationToken)
    {
        var row = WithExternalId(externalId).FirstOrDefault();
        if (row == null)
        {
            row = new ParticipantData { Id = Guid.NewGuid(), ExternalId = externalId, DisplayName = displayName, Type = participantType };
            Rows.Add(row);
        }

        return Task.FromResult(row);
    }

    public Task UpdateParticipantName(Guid id, string displayName, CancellationToken cancellationToken)
    {
        Renamed.Add((id, displayName));
        Rows.Single(r => r.Id == id).DisplayName = displayName;
        return Task.CompletedTask;
    }

    public Task<int> AnonymizeAsync(IEnumerable<Guid> entities, CancellationToken cancellationToken)
    {
        Anonymized.AddRange(entities);
        return Task.FromResult(entities.Count());
    }

    public Task<(IEnumerable<ParticipantData> items, int totalCount)> SearchParticipants(string searchString, ParticipantType? participantType, int? take, int? skip, CancellationToken cancellationToken, Guid? excludeUserId = default)
    {
        Searches.Add((searchString, participantType, take, skip));
        var found = Rows.Where(r => r.Id != excludeUserId && r.DisplayName.Contains(searchString, StringComparison.OrdinalIgnoreCase)).ToList();
        return Task.FromResult<(IEnumerable<ParticipantData>, int)>((found.Skip(skip ?? 0).Take(take ?? found.Count).ToList(), found.Count));
    }

    public Task<IEnumerable<ParticipantData>> GetAllExtendedAsync() => throw new NotSupportedException();
    public Task<IEnumerable<ParticipantData>> GetByIdsExtendedAsync(IEnumerable<Guid> ids) => Task.FromResult<IEnumerable<ParticipantData>>(Rows.Where(r => ids.Contains(r.Id)).ToList());
    public Task<IEnumerable<ParticipantData>> GetAllAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<ParticipantData>> SearchParticipantByDisplayName(string displayName, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<ParticipantData>> GetParticipantByType(int participantType, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<ParticipantData>> SynchronizeDeviceNames(CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<int> SearchParticipantsCount(string searchString, ParticipantType? participantType, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<ParticipantData> GetOrCreateAnonymizedParticipant(CancellationToken cancellationToken) => throw new NotSupportedException();
}
