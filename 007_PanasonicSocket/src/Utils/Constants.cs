/*
 * Holds the short keys used in requests, JSON field names and event topics, along with the socket
 * identity strings, the environment status labels and the log file location.
 */
namespace PanasonicSocket.Utils;

internal abstract class Constants
{
    public const string BatteryInfo = "btyInfo";
    public const string MfgBatteryId = "id";
    public const string ManufactureDate = "mfgDt";
    public const string SerialNumber = "serNm";
    public const string HealthPercentage = "hlthPcnt";
    public const string CycleCount = "cycCnt";
    public const string RatedCapacity = "ratedCap";
    public const string CurrentCapacity = "curCap";
    public const string CurrentCharge = "curChrg";
    public const string PartNo = "partNm";
    public const string Remaining = "remain";
    public const string IsDorriroConnected = "IsDorriroConnected";
    public const string SockInfo = "sockInfo";
    /// <summary>
    /// The manufacturer request key, whose answer is ManufacturerId.
    /// </summary>
    public const string Manufacturer = "mfg";
    public const string ManufacturerId = "pan01";
    /// <summary>
    /// Host, Type and ProgId repeat the literals passed to SocketConfig and make up the sockInfo
    /// answer, for example laptop.smartbattery:&lt;version&gt;.
    /// </summary>
    public const string Host = "laptop";
    public const string Type = "smartbattery";
    public const string ProgId = "windows.smartbattery.panasonic";
    public const string EnvStatusNormal = "normal";
    public const string EnvStatusHigh = "high";
    
    private static readonly string PathProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    /// <summary>
    /// With daily rolling, Serilog inserts the period before the extension, so several dated files
    /// appear next to this base name.
    /// </summary>
    public static readonly string LogPath = Path.Combine(PathProgramData, "ExampleVendor/Windows.SmartBattery.Panasonic/Logs/PanasonicLog_.txt");
}
