namespace Dratavo.DorriRo.Framework.Intercom
{
    /// <summary>
    /// Type numbers of the messages agents and the device server exchange. Cooked data is 240 and the
    /// check-in (device connect) 243, the number the server accepts as authentication; the device mux
    /// differs from the device-management mux (28), which the server also receives.
    /// </summary>
    public enum LandanixMessageType : byte
    {
        SmartBatteryInfo = 241,
        DeviceConnect = 243,
        DeviceMux = 244,
        DeviceInfo = 245,
        IcuNotice = 246
    }
}
