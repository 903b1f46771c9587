/*
 * String keys that name configuration values, kept as constants so every caller spells them the
 * same way.
 */
namespace Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Constants;

public static  class ConfigurationConstants
{
    /// <summary>
    /// Unlike the dotted keys below, this one has no section prefix and matches the
    /// SessionsConfiguration property name.
    /// </summary>
    public const string IsChatLogEnabled = "IsChatLogEnabled";

    public const string DeletionPolicyInDaysConfig = "MaintenanceConfig.DeletionPolicyInDays";

    /// <summary>
    /// All five attachments keys below begin with this prefix.
    /// </summary>
    public const string AttachmentsConfigPrefix = "AttachmentsConfig.";

    public const string AttachmentsEnabledConfig = "AttachmentsConfig.Enabled";

    public const string AttachmentsMaximumSizeBytesConfig = "AttachmentsConfig.MaximumSizeBytes";

    public const string AttachmentsFilterStateConfig = "AttachmentsConfig.FilterState";

    public const string AttachmentsWhiteListConfig = "AttachmentsConfig.WhiteList";

    public const string AttachmentsBlackListConfig = "AttachmentsConfig.BlackList";
}
