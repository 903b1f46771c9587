namespace Dratavo.Mellerex.Configuration.Constants;

public static  class ConfigurationConstants
{
    public const string IsChatLogEnabled = "IsChatLogEnabled";

    public const string DeletionPolicyInDaysConfig = "MaintenanceConfig.DeletionPolicyInDays";
}
