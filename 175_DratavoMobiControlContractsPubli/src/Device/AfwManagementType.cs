namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// The android for work management type
    /// </summary>
    public enum AfwManagementType
    {
        ///<summary>Unknown.</summary>
        Unknown,

        ///<summary>Android for Work managed profile.</summary>
        AfwManagedProfile,

        ///<summary>Android for Work managed device.</summary>
        AfwManagedDevice
    }
}
