namespace Dratavo.MobiControl.Contracts.PublicApi.CollectedData
{
    public enum DeviceCollectedDataType
    {
        /// <summary>
        /// Battery status
        /// </summary>
        BatteryStatus = -1,

        /// <summary>
        /// Available memory (specific memory type)
        /// </summary>
        AvailableMemory = -3,

        /// <summary>
        /// Available storage (disk/filesystem)
        /// </summary>
        AvailableStorage = -5,

        /// <summary>
        /// GPS location
        /// </summary>
        Location = -6,

        /// <summary>
        /// Service Set Identifier
        /// </summary>
        SSID = -7,

        /// <summary>
        /// Received Signal Strength Indicator
        /// </summary>
        RSSI = -8,

        /// <summary>
        /// IP Address
        /// </summary>
        IPAddress = -9,

        /// <summary>
        /// Cellular Carrier
        /// </summary>
        CellularCarrier = -10,

        /// <summary>
        /// Cellular signal strength
        /// </summary>
        CellularSignalStrength = -11,

        /// <summary>
        /// Call log
        /// </summary>
        CallLog = -12,

        /// <summary>
        /// Added in 6.3.1.
        /// </summary>
        BSSID = -13,

        /// <summary>
        /// Added in 6.4.1
        /// </summary>
        TrafficUsb = -14,

        /// <summary>
        /// Added in 6.4.1
        /// </summary>
        TrafficWifi = -15,

        /// <summary>
        /// Added in 6.4.1
        /// </summary>
        TrafficCellular = -16,

        /// <summary>
        /// Added in 6.4.1
        /// </summary>
        TrafficCellularRoaming = -17,

        /// <summary>
        /// Added in 6.4.1
        /// </summary>
        TrafficCellularTethered = -18,

        /// <summary>
        /// Added in 6.4.1
        /// </summary>
        VoiceUsage = -19,

        /// <summary>
        /// Added in 7.0.1
        /// </summary>
        OperatingSystemVersion = -20,

        /// <summary>
        /// Added in HF218
        /// </summary>
        AvailableInternalStorage = -22,

        /// <summary>
        /// Added in HF218
        /// </summary>
        AvailableExternalStorage = -24,

        /// <summary>
        /// Added in HF523/7.4.0 SR2
        /// </summary>
        DroppedCalls = -25,

        /// <summary>
        /// Added in HF523/7.4.0 SR2
        /// </summary>
        SuccessCalls = -26,

        /// <summary>
        /// Added in HF523/7.4.0 SR2
        /// </summary>
        MissedCalls = -27,

        /// <summary>
        /// Added in HF523/7.4.0 SR2
        /// </summary>
        ForegroundApp = -28,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterBatteryLow = -1000,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterCleanPrinthead = -1001,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterAvailableSdCardStorage = -1002,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterCutterJammed = -1003,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterHeadCold = -1004,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterHeadElementBad = -1005,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterHeadOpen = -1006,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterHeadTooHot = -1007,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterLabelReady = -1008,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterMediaLow = -1009,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterPaperOut = -1010,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterPowerOn = -1011,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterPowerSupplyOverTemp = -1012,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterPqJobCompleted = -1013,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterPaused = -1014,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterReplaceHead = -1015,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterRewindFull = -1016,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterRfidError = -1017,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterRibboninWarning = -1018,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterRibbonLow = -1019,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterRibbonOut = -1020,

        /// <summary>
        /// Kind of ItemPrinterStatus device data collections
        /// </summary>
        PrinterZbiBasicForcedRuntimeError = -1021
    }
}
