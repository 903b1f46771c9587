namespace Dratavo.MobiControl.Contracts.PublicApi.InstalledApplications
{
    /// <summary>
    /// Defines VPP token assignment supported by DRATAVO MobiControl
    /// </summary>
    public enum VppTokenAssignmentType
    {
        AppleIdBased = 0,
        DeviceBased,
    }
}
