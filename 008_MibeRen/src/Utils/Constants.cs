/*
 * Holds the string keys and settings shared across the app: the JSON names that BatteryInfo maps,
 * the request and feature keys sent through XtsProvider, the discovery values and the log file
 * path. The class is abstract and has only const and static members, so it serves as a holder for
 * constants.
 */
using System;
using System.IO;

namespace MibeRen.Utils;

abstract class Constants
{
        /// <summary>
        /// Resolves to the machine-wide application data folder, which is the root of LogPath.
        /// </summary>
        private static readonly string PathProgramData =
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

    // Required keys for battery requests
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

    // Request key for dorriro status
    public const string IsDorriroConnected = "IsDorriroConnected";
    
    // Others
    public const string SockInfo = "sockInfo";
    public const string Manufacturer = "mfg";
    public const string ManufacturerId = "pan01";

    /// <summary>
    /// Host and Type hold the same values that XtsProvider passes to Discover; ProgId matches
    /// XtsProvider's programId.
    /// </summary>
    public const string Host = "laptop";
    public const string Type = "smartbattery";
    public const string ProgId = "windows.smartbattery.lorvolin";

    public const string THUMBPRINT = "ebabd13769964ea7279533174328f28bb711cb03";

    public const string EnvStatusNormal = "normal";
    public const string EnvStatusHigh = "high";

    public static readonly string LogPath =
        Path.Combine(PathProgramData, "DRATAVO/Windows.SmartBattery.Lorvolin/Logs/MibeRenLog_.txt");
}
