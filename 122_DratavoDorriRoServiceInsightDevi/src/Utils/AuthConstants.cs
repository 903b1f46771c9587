namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Utils;

/// <summary>
/// Where a baseline's charts are configured: per OS in the config service, else in the
/// connection's own database.
/// </summary>
public enum OIPathFormat
{
    Default,
    OS
}

/// <summary>
/// The baseline ids a report upgrade moves permissions from and to. The tree holds neither
/// value; these names stand for them and are reported as such.
/// </summary>
public static class AuthConstants
{
    public const string OldBaselineId = "old";

    public const string NewBaselineId = "new";
}
