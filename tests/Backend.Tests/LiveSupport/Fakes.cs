using System.Reflection;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess;

namespace Backend.Tests.LiveSupport;

/// <summary>Settings table in memory, in place of the Settings_* procedures.</summary>
public class FakeAdoSettingsDataProvider : IAdoSettingsDataProvider
{
    public List<SettingsData> Rows { get; } = new();

    public Task<IEnumerable<SettingsData>> GetByNameAsync(string name, CancellationToken cancellationToken) =>
        Task.FromResult<IEnumerable<SettingsData>>(Rows.Where(r => r.Name == name).ToList());

    public Task<int> InsertAsync(SettingsData value, CancellationToken cancellationToken)
    {
        Rows.Add(value);
        return Task.FromResult(1);
    }

    public Task<IEnumerable<SettingsData>> GetByNamesAsync(IEnumerable<string> names, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<int> UpdateAsync(SettingsData value, SettingsDataColumns ignoreColumns, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<int> UpsertBulkAsync(IEnumerable<SettingsData> values, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<SettingsData>> SearchByNameAsync(string searchName, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task UpdateLandanixDeviceConfigAsync(string name, string value, CancellationToken cancellationToken) => throw new NotSupportedException();
}

/// <summary>Another server's message handler: records what it is handed and answers 200.</summary>
public class FakePeerHandler : IInterMellerexMessageHandler
{
    public List<string> Events { get; } = new();
    public List<string> Requests { get; } = new();

    public Task HandleServerEvent(string message)
    {
        Events.Add(message);
        return Task.CompletedTask;
    }

    public Task<InterMellerexSendRes> HandleServerRequest(string message)
    {
        Requests.Add(message);
        return Task.FromResult(new InterMellerexSendRes { StatusCode = 200 });
    }

    public Task<InterMellerexSendRes> DeliverByParticipantId(Guid pid, string message) => throw new NotSupportedException();
    public Task<InterMellerexSendRes> DeliverByConnectionId(Guid cid, string message) => throw new NotSupportedException();
}

/// <summary>Presence_* procedures in memory: records the updates and answers with a fixed status.</summary>
public class FakePresenceDataProvider : IPresenceDataProvider
{
    public PresenceStatus? Answer { get; set; } = PresenceStatus.Available;
    public List<(string Call, Guid UserId, object Value)> Updates { get; } = new();

    public Task<IEnumerable<PresenceData>> GetUsersStatesAsync(IEnumerable<Guid> userIds, CancellationToken cancellationToken = default) =>
        Task.FromResult(userIds.Select(id => new PresenceData { UserId = id, Status = PresenceStatus.Away }));

    public Task<PresenceStatus?> UpdateSignalingStateAsync(Guid userId, bool state, CancellationToken cancellationToken = default) =>
        Record("signaling", userId, state);

    public Task<PresenceStatus?> UpdateCallStateAsync(Guid userId, bool state, CancellationToken cancellationToken = default) =>
        Record("call", userId, state);

    public Task<PresenceStatus?> UpdateStatusAsync(Guid userId, PresenceStatus? status, CancellationToken cancellationToken = default) =>
        Record("status", userId, status);

    private Task<PresenceStatus?> Record(string call, Guid userId, object value)
    {
        Updates.Add((call, userId, value));
        return Task.FromResult(Answer);
    }
}

/// <summary>Stands in for any interface: records each call and answers Task-returning ones at once.</summary>
public class RecordingProxy : DispatchProxy
{
    public List<(string Method, object[] Args)> Calls { get; } = new();

    public static (T Proxy, List<(string Method, object[] Args)> Calls) Create<T>() where T : class
    {
        var proxy = DispatchProxy.Create<T, RecordingProxy>();
        return (proxy, ((RecordingProxy)(object)proxy).Calls);
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        Calls.Add((targetMethod.Name, args));
        return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
    }
}
