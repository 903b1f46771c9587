using System.Globalization;
using Dratavo.Mellerex.Configuration.Interfaces;
using Dratavo.Mellerex.Configuration.Models;
using Dratavo.Mellerex.Share.Settings;

namespace Dratavo.Mellerex.Configuration.Implementation.Services;

/// <summary>
///     <see cref="IConfigurationService"/> implementation backed by <see cref="ISettingsDataProvider"/>.
/// </summary>
public class ConfigurationService : IConfigurationService
{
    private readonly ISettingsDataProvider m_SettingsDataProvider;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ConfigurationService"/> class.
    /// </summary>
    /// <param name="settingsDataProvider">Settings data provider.</param>
    public ConfigurationService(ISettingsDataProvider settingsDataProvider)
    {
        m_SettingsDataProvider = settingsDataProvider;
    }

    /// <inheritdoc />
    public async Task<bool> GetBoolAsync(string configurationKey, bool defaultValue, CancellationToken cancellationToken)
    {
        var settings = await m_SettingsDataProvider.SearchByName(configurationKey, cancellationToken);
        if (settings == null || settings.Count == 0)
        {
            return defaultValue;
        }

        var setting = settings.First();
        return bool.TryParse(setting.Value, out var value) ? value : defaultValue;
    }

    /// <inheritdoc />
    public async Task<SessionsConfiguration> GetSessionsConfigurationAsync(CancellationToken cancellationToken)
    {
        const int defaultSessionRetentionDays = 7;

        var settings = await m_SettingsDataProvider.GetByNamesAsync(
            [
                "MaintenanceConfig.DeletionPolicyInDays",
                "IsChatLogEnabled",
            ],
            cancellationToken);

        var sessionRetentionPeriod = settings.TryGetValue("MaintenanceConfig.DeletionPolicyInDays", out var retentionDaysValue) &&
                                     int.TryParse(retentionDaysValue, out var retentionDays)
            ? retentionDays
            : defaultSessionRetentionDays;

        var chatLogEnabled = !settings.TryGetValue("IsChatLogEnabled", out var chatLogValue) ||
                             !bool.TryParse(chatLogValue, out var parsedChatLogEnabled) ||
                             parsedChatLogEnabled;

        return new SessionsConfiguration
        {
            SessionRetentionPeriod = sessionRetentionPeriod,
            IsChatLogEnabled = chatLogEnabled,
        };
    }

    /// <inheritdoc />
    public async Task UpdateSessionsConfigurationAsync(SessionsConfiguration configuration, CancellationToken cancellationToken)
    {
        const int minSessionRetentionDays = 7;
        const int maxSessionRetentionDays = 365;

        if (configuration is null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        if (configuration.SessionRetentionPeriod is < minSessionRetentionDays or > maxSessionRetentionDays)
        {
            throw new ArgumentOutOfRangeException(
                nameof(configuration),
                configuration.SessionRetentionPeriod,
                $@"Session retention period must be between {minSessionRetentionDays} and {maxSessionRetentionDays} days.");
        }

        var settings = new Dictionary<string, string>
        {
            {
                "MaintenanceConfig.DeletionPolicyInDays",
                configuration.SessionRetentionPeriod.ToString(CultureInfo.InvariantCulture)
            },
            { "IsChatLogEnabled", configuration.IsChatLogEnabled.ToString() },
        };

        await m_SettingsDataProvider.UpsertBulkAsync(settings, cancellationToken);
    }
}
