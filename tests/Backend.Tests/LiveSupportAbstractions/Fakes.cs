using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Backend.Tests.LiveSupportAbstractions;

/// <summary>Settings table in memory; names are searched by prefix as the settings procedures do.</summary>
public class FakeSettingsDataProvider : ISettingsDataProvider
{
    public Dictionary<string, string> Settings { get; } = new();
    public List<DeviceAttachmentsConfig> DeviceConfigs { get; } = new();

    public Task<Dictionary<string, string>> SearchByName(string name, CancellationToken cancellationToken) =>
        Task.FromResult(Settings.Where(s => s.Key.StartsWith(name)).ToDictionary(s => s.Key, s => s.Value));

    public Task<Dictionary<string, string>> GetByNamesAsync(string[] names, CancellationToken cancellationToken) =>
        Task.FromResult(Settings.Where(s => names.Contains(s.Key)).ToDictionary(s => s.Key, s => s.Value));

    public Task UpsertBulkAsync(Dictionary<string, string> settings, CancellationToken cancellationToken)
    {
        foreach (var setting in settings)
        {
            Settings[setting.Key] = setting.Value;
        }
        return Task.CompletedTask;
    }

    public Task UpdateDeviceAttachmentsConfig(DeviceAttachmentsConfig config, CancellationToken cancellationToken)
    {
        DeviceConfigs.Add(config);
        return Task.CompletedTask;
    }

    public Task<McLicenseDetails> GetMcLicenseDetails() => throw new NotSupportedException();
    public Task SetMcLicenseDetails(McLicenseDetails licenseDetails) => throw new NotSupportedException();
    public Task WriteEncryptedKey(byte[] encryptedKey) => throw new NotSupportedException();
    public Task<byte[]> ReadEncryptedKey() => throw new NotSupportedException();
    public Task<string> GetLandanixTokenKey() => throw new NotSupportedException();
}

/// <summary>Records the events published to all servers.</summary>
public class FakeMessagingService : IMessagingService
{
    public List<BaseEvent> Published { get; } = new();

    public Task<bool> PublishAsync<TEvent>(TEvent message) where TEvent : BaseEvent
    {
        Published.Add(message);
        return Task.FromResult(true);
    }

    public Task<bool> PublishToLocalServerAsync<TEvent>(TEvent message) where TEvent : BaseEvent => throw new NotSupportedException();
    public Task<bool> PublishToRemoteServersAsync<TEvent>(TEvent message) where TEvent : BaseEvent => throw new NotSupportedException();
    public Task<bool> SendRequestToLocalServerAsync<TRequest>(TRequest message) where TRequest : BaseRequest => throw new NotSupportedException();
    public Task<bool> SendRequestToRemoteServerAsync<TRequest>(TRequest message, SignalingServerType? serverType = null) where TRequest : BaseRequest => throw new NotSupportedException();
}

/// <summary>The rules the external product gives: allowed features, switched-on features and queues.</summary>
public class FakeAccessRules
{
    public HashSet<string> AllowedFeatures { get; } = new();
    public HashSet<string> EnabledFeatures { get; } = new();
    public HashSet<int> AllowedQueues { get; } = new();
}

public class FakeExternalAccessControlService(FakeAccessRules rules) : IExternalAccessControlService
{
    public Task<bool> IsAllowed(CommonUserEntity user, string chatFeature) => Task.FromResult(rules.AllowedFeatures.Contains(chatFeature));
    public Task<bool> IsAllowed(Guid userId, string chatFeature) => Task.FromResult(rules.AllowedFeatures.Contains(chatFeature));
    public Task<bool> IsSupportQueueAllowed(CommonUserEntity user, int queueId) => Task.FromResult(rules.AllowedQueues.Contains(queueId));
    public Task<IList<int>> GetAllowedSupportQueues(string externalId) => Task.FromResult<IList<int>>(rules.AllowedQueues.ToList());
    public Task<bool> IsFeatureEnabled(string chatFeature) => Task.FromResult(rules.EnabledFeatures.Contains(chatFeature));
}
