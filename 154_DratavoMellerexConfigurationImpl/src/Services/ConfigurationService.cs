/*
 * Reads and writes live-support settings through the settings data provider, turning stored
 * strings into typed values with fallbacks for missing or unparsable entries. Boolean lookups read
 * the first match of a name search. Session settings are read and written as two named keys, and a
 * write is range-checked, bulk-upserted and then announced with a change event. Attachment
 * settings are gathered by a name search on the attachments prefix into a typed configuration,
 * which the device refresh reduces to the list of the filter in force before handing it back to
 * the provider.
 */
using System.Globalization;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Constants;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.Share.Enums;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Settings;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Constants;

namespace Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Services;

/// <summary>
///     <see cref="IConfigurationService"/> implementation backed by <see cref="ISettingsDataProvider"/>.
/// </summary>
public class ConfigurationService : IConfigurationService
{
    private readonly ISettingsDataProvider m_SettingsDataProvider;
    private readonly IMessagingService m_MessagingService;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ConfigurationService"/> class.
    /// </summary>
    /// <param name="settingsDataProvider">Settings data provider.</param>
    /// <param name="messagingService">Messaging service.</param>
    public ConfigurationService(ISettingsDataProvider settingsDataProvider, IMessagingService messagingService)
    {
        m_SettingsDataProvider = settingsDataProvider;
        m_MessagingService = messagingService;
    }

    /// <inheritdoc />
    public async Task<bool> GetBoolAsync(string configurationKey, bool defaultValue, CancellationToken cancellationToken)
    {
        // When the search matches more than one entry, only the first one enumerated is read.
        var settings = await m_SettingsDataProvider.SearchByName(configurationKey, cancellationToken);
        if (settings == null || settings.Count == 0)
        {
            return defaultValue;
        }

        var setting = settings.First();
        // bool.TryParse accepts "true" or "false" in any case, with surrounding whitespace, so a
        // stored "1" or "yes" falls back to defaultValue.
        return bool.TryParse(setting.Value, out var value) ? value : defaultValue;
    }

    /// <inheritdoc />
    public async Task<(SessionsConfiguration config, bool emptyConfig)> GetSessionsConfigurationAsync(CancellationToken cancellationToken)
    {
        const int defaultSessionRetentionDays = 7;

        var settings = await m_SettingsDataProvider.GetByNamesAsync(
            [
                "MaintenanceConfig.DeletionPolicyInDays",
                "IsChatLogEnabled",
            ],
            cancellationToken);

        // A stored "30" gives 30, while a missing or unparsable value such as "abc" gives 7;
        // nothing checks the range on read, so a stored "0" comes back as 0.
        var sessionRetentionPeriod = settings.TryGetValue("MaintenanceConfig.DeletionPolicyInDays", out var retentionDaysValue) &&
                                     int.TryParse(retentionDaysValue, out var retentionDays)
            ? retentionDays
            : defaultSessionRetentionDays;

        // Chat logging defaults to on: a missing key or an unparsable value yields true, and only
        // a value that parses to false turns it off, so "False" gives false but "no" gives true.
        var chatLogEnabled = !settings.TryGetValue("IsChatLogEnabled", out var chatLogValue) ||
                             !bool.TryParse(chatLogValue, out var parsedChatLogEnabled) ||
                             parsedChatLogEnabled;

        // emptyConfig is true only when neither key was found, which lets the caller tell pure
        // defaults from stored values.
        return (new SessionsConfiguration
        {
            SessionRetentionPeriod = sessionRetentionPeriod,
            IsChatLogEnabled = chatLogEnabled,
        }, settings.Count == 0);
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

        // Values of 7 and 365 pass, while 6 or 366 throw before anything is written.
        if (configuration.SessionRetentionPeriod is < minSessionRetentionDays or > maxSessionRetentionDays)
        {
            throw new ArgumentOutOfRangeException(
                nameof(configuration),
                configuration.SessionRetentionPeriod,
                $@"Session retention period must be between {minSessionRetentionDays} and {maxSessionRetentionDays} days.");
        }

        // Retention is formatted with the invariant culture. bool.ToString writes "True" or
        // "False", which bool.TryParse reads back on the next get.
        var settings = new Dictionary<string, string>
        {
            {
                "MaintenanceConfig.DeletionPolicyInDays",
                configuration.SessionRetentionPeriod.ToString(CultureInfo.InvariantCulture)
            },
            { "IsChatLogEnabled", configuration.IsChatLogEnabled.ToString() },
        };

        // The event is published only after the upsert completes, so a failing upsert throws and
        // publishes nothing.
        await m_SettingsDataProvider.UpsertBulkAsync(settings, cancellationToken);
        await m_MessagingService.PublishAsync(new SessionConfigurationChangedEvent());
    }

    /// <inheritdoc />
    public async Task<AttachmentsConfiguration> GetAttachmentsConfigurationAsync(CancellationToken cancellationToken)
    {
        // Returns null instead of a defaulted object when nothing matches, and
        // RefreshDeviceAttachmentsConfig relies on that null to report missing settings.
        var settings = await m_SettingsDataProvider.SearchByName(ConfigurationConstants.AttachmentsConfigPrefix, cancellationToken);
        if (settings == null || settings.Count == 0)
        {
            return null;
        }

        // Enabled stays false unless the stored value parses to true. A missing or unparsable size
        // takes the default constant. The filter state is parsed case-insensitively and otherwise
        // falls back to Off. The lists are used as stored, with default lists when their keys are
        // absent.
        return new AttachmentsConfiguration
        {
            Enabled = settings.TryGetValue(ConfigurationConstants.AttachmentsEnabledConfig, out var enabledValue) &&
                      bool.TryParse(enabledValue, out var enabled) && enabled,
            MaximumSizeBytes = settings.TryGetValue(ConfigurationConstants.AttachmentsMaximumSizeBytesConfig, out var sizeValue) &&
                               long.TryParse(sizeValue, out var size)
                ? size
                : AttachmentsConstants.DefaultAttachmentsMaximumSizeBytes,
            FilterState = settings.TryGetValue(ConfigurationConstants.AttachmentsFilterStateConfig, out var filterValue) &&
                          Enum.TryParse(filterValue, true, out AttachmentsFilterState filterState)
                ? filterState
                : AttachmentsFilterState.Off,
            WhiteList = settings.TryGetValue(ConfigurationConstants.AttachmentsWhiteListConfig, out var whiteList)
                ? whiteList
                : AttachmentsConstants.DefaultAttachmentsWhiteList,
            BlackList = settings.TryGetValue(ConfigurationConstants.AttachmentsBlackListConfig, out var blackList)
                ? blackList
                : AttachmentsConstants.DefaultAttachmentsBlackList,
        };
    }

    /// <inheritdoc />
    public async Task<bool> RefreshDeviceAttachmentsConfig(CancellationToken cancellationToken)
    {
        var configuration = await GetAttachmentsConfigurationAsync(cancellationToken);

        // Devices get only the list of the filter in force; no settings means attachments are off,
        // and the result tells the caller that the settings were missing.
        await m_SettingsDataProvider.UpdateDeviceAttachmentsConfig(
            new DeviceAttachmentsConfig
            {
                Enabled = configuration?.Enabled ?? false,
                MaximumSizeBytes = configuration?.MaximumSizeBytes ?? 0,
                WhiteList = configuration?.FilterState == AttachmentsFilterState.WhiteList ? configuration.WhiteList : null,
                BlackList = configuration?.FilterState == AttachmentsFilterState.BlackList ? configuration.BlackList : null,
            },
            cancellationToken);

        // True means no attachment settings existed, so the devices were sent attachments off with
        // a size of 0 and no lists.
        return configuration is null;
    }
}
